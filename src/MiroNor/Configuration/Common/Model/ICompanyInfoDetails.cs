using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.Configuration.Common.Model
{
    /// <summary>
    /// Represents a MiroNor *Company* that is the root/top node of the Settings Distribution.
    /// <br/> Settings Grouping/Distribution is strictly related with a particular Company, which is normally for the credentials; however it is independent of them as well.
    /// <br/> This interface is used when more detail is required about a Company, whereas basic information is represented by <see cref="ICompanyInfo"/> type.
    /// Example:
    /// <br/> Settings are grouped by Company Level, e.g. CID_SAMPLE
    /// <br/> Through lowest level settings and their backup are in the form of
    /// <br/> either c-* or e.g. CID_SAMPLE-* or CID_SAMPLE-a3670fb1-85e8-48c0-88e4-1470051b9762
    /// <br/> *company key* or *CID* is the key of the company i.e. CID_SAMPLE or * or CID_SAMPLE-* in this example.
    /// </summary>
    public interface ICompanyInfoDetails : ICompanyInfo, IVersionedEntity
    {
        /// <summary>
        /// Applications tied to this company, as strings. The property is declared never null, so
        /// an empty sequence means none. Re-listing IVersionedEntity adds nothing, since
        /// ICompanyInfo already extends it.
        /// </summary>
        [NotNull]
        IEnumerable<string> Applications { get; }
    }
}
