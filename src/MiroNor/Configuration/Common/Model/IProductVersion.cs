using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Configuration.Common.Model
{
    /// <summary>
    /// Represents a *ProductVersion* i.e. Release Version of a Product (Application).
    /// <br/> A Same application may be shipped with different versions, tho its versions share same *Settings Metadata/Definitions*.
    /// <br/> Therefore a same *ProductVersion* can be in scope of multiple application versions.
    /// </summary>
    public interface IProductVersion
    {
        /// <summary>
        /// ProductVersion, aka application version.
        /// </summary>
        Version Version { get; }

        /// <summary>
        /// Release date of this version.
        /// </summary>
        DateTime ReleaseDate { get; }

        /// <summary>
        /// Retire date of this version.
        /// </summary>
        DateTime? RetireDate { get; }

        /// <summary>
        /// Release Notes about changes, fixes and new features included in this Product Version
        /// </summary>
        [CanBeNull]
        string ReleaseNotes { get; }
    }
}
