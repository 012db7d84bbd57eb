using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Configuration.Common.Model
{
    /// <summary>
    /// Represents a MiroNor *Company* that is the root/top node of the Settings Distribution.
    /// <br/> Settings Grouping/Distribution is strictly related with a particular Company, which is normally for the credentials; however it is independent of them as well.
    /// <br/> This interface is used when just requesting basic information about a Company, whereas its detail is represented by <see cref="ICompanyInfoDetails"/> type.
    /// Example:
    /// <br/> Settings are grouped by Company Level, e.g. CID_SAMPLE
    /// <br/> Through lowest level settings and their backup are in the form of
    /// <br/> either c-* or e.g. CID_SAMPLE-* or CID_SAMPLE-a3670fb1-85e8-48c0-88e4-1470051b9762
    /// <br/> *company key* or *CID* is the key of the company i.e. CID_SAMPLE or * or CID_SAMPLE-* in this example.
    /// </summary>
    public interface ICompanyInfo : IVersionedEntity
    {
        /// <summary>
        /// Company's unique Id, e.g. "CID_SAMPLE".
        /// </summary>
        [NotNull]
        string Cid { get; }

        /// <summary>
        /// Company name, declared never null. Only Cid is documented as the company's unique Id.
        /// Code that matches or groups companies should therefore key on Cid and not assume Name is
        /// unique.
        /// </summary>
        [NotNull]
        string Name { get; }

        /// <summary>
        /// Company's "*domain*", for DMS and other purposes e.g. eService assignments.
        /// </summary>
        Guid Domain { get; }
    }
}
