// Stands in for System.ServiceModel.Web.WebGetAttribute (System.ServiceModel.Web, not served for .NET):
// a replacement written here from its caller (011 DefaultOperationDescriptorFactory, which turns it into a GET WebInvoke).
namespace System.ServiceModel.Web
{
    /// <summary>Marks a contract operation as an HTTP GET operation.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class WebGetAttribute : Attribute
    {
        private WebMessageBodyStyle _bodyStyle;
        private WebMessageFormat _responseFormat;

        /// <summary>The address template relative to the service's base address; null means the operation's name.</summary>
        public string UriTemplate { get; set; }

        public WebMessageBodyStyle BodyStyle
        {
            get => _bodyStyle;
            set { _bodyStyle = value; IsBodyStyleSetExplicitly = true; }
        }

        public WebMessageFormat ResponseFormat
        {
            get => _responseFormat;
            set { _responseFormat = value; IsResponseFormatSetExplicitly = true; }
        }

        public bool IsBodyStyleSetExplicitly { get; private set; }

        public bool IsResponseFormatSetExplicitly { get; private set; }
    }
}
