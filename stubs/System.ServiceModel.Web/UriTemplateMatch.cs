// Stands in for System.UriTemplateMatch (System.ServiceModel.Web, not served for .NET): a replacement written here
// from its callers (011 RequestDispatcher, DefaultOperationDescriptorFactory, HttpRequestContext).
using System.Collections.Specialized;

namespace System
{
    /// <summary>The result of matching a request address against a <see cref="UriTemplate" />.</summary>
    public class UriTemplateMatch
    {
        /// <summary>The address that was matched.</summary>
        public Uri RequestUri { get; set; }

        /// <summary>The template that matched.</summary>
        public UriTemplate Template { get; set; }

        /// <summary>The value stored beside the template in its <see cref="UriTemplateTable" />.</summary>
        public object Data { get; set; }

        /// <summary>The (unescaped) values of the template's variables, by variable name (case-insensitive).</summary>
        public NameValueCollection BoundVariables { get; } = new NameValueCollection();
    }
}
