// Stands in for System.ServiceModel.Web.WebInvokeAttribute (System.ServiceModel.Web, not served for .NET):
// a replacement written here from its callers (011 DefaultOperationDescriptorFactory, WebApiClientExtensions,
// WebSocketClientExtensions and the contract interfaces). Uses 011's own WebMessageFormat/WebMessageBodyStyle.
namespace System.ServiceModel.Web
{
    /// <summary>Marks a contract operation as an HTTP operation: its method and the template of its address.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class WebInvokeAttribute : Attribute
    {
        private WebMessageBodyStyle _bodyStyle;
        private WebMessageFormat _requestFormat;
        private WebMessageFormat _responseFormat;

        /// <summary>The HTTP method ("GET", "POST", "PUT", "DELETE", ...); POST when not named.</summary>
        public string Method { get; set; } = "POST";

        /// <summary>The address template relative to the service's base address; null means the operation's name.</summary>
        public string UriTemplate { get; set; }

        public WebMessageBodyStyle BodyStyle
        {
            get => _bodyStyle;
            set { _bodyStyle = value; IsBodyStyleSetExplicitly = true; }
        }

        public WebMessageFormat RequestFormat
        {
            get => _requestFormat;
            set { _requestFormat = value; IsRequestFormatSetExplicitly = true; }
        }

        public WebMessageFormat ResponseFormat
        {
            get => _responseFormat;
            set { _responseFormat = value; IsResponseFormatSetExplicitly = true; }
        }

        public bool IsBodyStyleSetExplicitly { get; private set; }

        public bool IsRequestFormatSetExplicitly { get; private set; }

        public bool IsResponseFormatSetExplicitly { get; private set; }
    }
}
