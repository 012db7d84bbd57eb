using MiroNor.Common;

namespace MiroNor.Configuration.Common
{
    /// <summary>
    /// These domains are used by QueryString Util type, for generating persistent references out of
    /// active references.
    /// </summary>
    public class Domains
    {
        /// <summary>
        /// Persistent references generated from this domain depend on these values staying
        /// unchanged.
        /// </summary>
        public static readonly Huid Definitions = new Huid(Huid.Apps.Configuration, 4, 1);
    }
}
