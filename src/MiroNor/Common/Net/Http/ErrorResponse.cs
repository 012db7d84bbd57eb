using System.Collections.Generic;
using System.Runtime.Serialization;
using MiroNor.Common.Annotations;
using Newtonsoft.Json;

namespace MiroNor.Common.Net.Http
{
    /// <summary>
    /// Holds both OAuth-style fields (Error, Description) and ASP.NET-style fields (Message,
    /// StackTrace), so any of them may be null depending on which style the server used. Error has
    /// no JsonProperty and binds by its own name.
    /// </summary>
    public sealed class ErrorResponse
    {
        /// <summary>
        /// OAuth style error.
        /// Contains only error description.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// OAuth style error description.
        /// Contains only error description.
        /// </summary>
        [JsonProperty("error_description")]
        public string Description { get; set; }

        /// <summary>
        /// Generic ASP.NET MVC style error message, an alias of Exception.Message as included in server response.
        /// Contains both exception type and error description (as specified by the <see cref="HttpError.IncludeErrorDetailPolicy"/>).
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Exception.StackTrace as returned by the server. May be null.
        /// </summary>
        [DataMember(IsRequired = false)]
        [JsonProperty("stack_trace")]
        public string StackTrace { get; set; }

        /// <summary>
        /// Any additional data as defined by the HttpError instance. May be null.
        /// </summary>
        [DataMember(IsRequired = false)]
        [JsonProperty("additional_data")]
        [CanBeNull]
        public IDictionary<string, string> AdditionalData { get; set; }
    }
}
