using System.Runtime.Serialization;

namespace MiroNor.Configuration.Common.Model
{
    /// <summary>
    /// Enumeration that indicates different supported application types to be used in Settings Grouping
    /// <br/> Configuration parameters are always identified by an unique path,
    /// <br/> where each path segment contributes to the unique identification of an Configuration parameter.
    /// <br/> This enumeration represents the application that some particular setting belongs to i.e. Application Component Integration.
    /// </summary>
    [DataContract(Namespace = "")]
    public enum ApplicationType
    {
        /// <summary>
        /// Stand-alone application that does not have any external dependency.
        /// </summary>
        [EnumMember]
        Standalone = 0,

        /// <summary>
        /// Application Module that can be referenced by other applications via Settings Grouping/Scoping Segments.
        /// <br/> Module settings may be defined as needed. e.g. An Application Module e.g. Texting might be defined by
        /// <br/> c*,APP,APP_CMP,module,PARAM. However Integrated Applications might use their Settings through Different Paths,
        /// <br/> e.g. c*,*,TxtSample,module,PARAM or just c*,*,*,module,PARAM
        /// </summary>
        [EnumMember]
        Module = 1
    }
}
