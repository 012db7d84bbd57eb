using System.Collections.Generic;
using MiroNor.Common.Annotations;
using MiroNor.Common.Device;

namespace MiroNor.Configuration.Common.Model
{
    /// <summary>
    /// Represents a MiroNor *Application*.
    /// <br/> Settings Grouping/Distribution is strictly related with a particular MiroNor Application/ApplicationComponent.
    /// <br/> e.g. for an eService of type *AppSample*,
    /// <br/> *AppSample* is the application key for example. It may have various Application Components e.g. iOS, Android, Web and Backend Api,
    /// <br/> which are shipped together with *AppSample* and managed by *ProductVersion* lifecycle.
    /// </summary>
    public interface IApplication : IVersionedEntity
    {
        /// <summary>
        /// Application's unique key.
        /// </summary>
        [NotNull]
        string Key { get; }

        /// <summary>
        /// Application's unique Name.
        /// </summary>
        [NotNull]
        string Name { get; }

        /// <summary>
        /// The Type of the Application.
        /// </summary>
        ApplicationType Type { get; }

        /// <summary>
        /// Application dependencies in the form "<application key> <space> <app version>".
        /// Example: "AppHub 1.10.0 AccountManagement 2.3.0"
        /// </summary>
        [NotNull]
        IEnumerable<string> Dependencies { get; }

        /// <summary>
        /// Platform the application is capable of running.
        /// May be <see cref="OperatingSystems.Any"/> for cross-platform applications e.g. Apps Hosted HTML5+Javascript+Phonegap frameworks.
        /// </summary>
        [NotNull]
        IEnumerable<OperatingSystems> Platforms { get; }

        /// <summary>
        /// Whether this Application Component has been finalized for delivery or not.
        /// </summary>
        bool Released { get; }
    }
}
