using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;
using MiroNor.Common.Device;
using MiroNor.Common.Parameters;

namespace MiroNor.Configuration.Common.Model
{
    /// <summary>
    /// Represents the value of something, with version information.
    /// Systemwide settings are in the form of Key/Value
    /// </summary>
    /// <remarks>
    /// Instances of this class are expected to be short-lived,
    /// with no caching or long-term retention.
    /// </remarks>
    public interface ISettingValue
    {
        /// <summary>
        /// The name of the application or component associated with this setting
        /// When present, only that application or component can access the value
        /// of the requested setting. If null, the setting can be read by any application;
        /// for e.g. an ApplicationComponent might define secret shared keys at higher levels
        /// within the settings parameter Hierarchy which might be intended to be read by each [ApplicationComponent]
        /// For example: c*,APP_SAMPLE,*,module,PARAM
        /// </summary>
        [CanBeNull]
        string Application { get; }

        /// <summary>
        /// Specifies a Module Name to denote if this setting is only relevant to a particular *Module*
        /// At the beginning/root is always the preceding upper scoping node i.e. *Company Level*
        /// Followed by Application,ApplicationComponent, Module and Parameter in the 2nd 3rd 4th 
        /// and 5th segments
        /// i.e. [Company]/[Application]/[ApplicationComponent]/[Module]/[Parameter Name]
        /// <br/> Module indicates a logical module in the form of EventLog Instance ID i.e. EventLog
        /// Which may include Connectors, Providers, Domains, Triggers etc. must be specified by module integration
        /// at the time of registering module/application component into the EventLog System.
        /// </summary>
        [CanBeNull]
        string Module { get; }

        /// <summary>
        /// Returns the unique name of this setting.
        /// This name is assigned as part of the Settings Metadata creation/management.
        /// </summary>
        [NotNull]
        string Name { get; }

        /// <summary>
        /// Returns the scope for this setting.
        /// </summary>
        SettingScope Scope { get; }

        /// <summary>
        /// Returns the optional version of the associated *ProductVersion* i.e. *AppInstanceBackend*.
        /// When non-null, only this version of the specified *ApplicationComponent* can access the value of the requested setting.
        /// </summary>
        [CanBeNull]
        Version Version { get; }

        /// <summary>
        /// Returns the platform on which this setting is available.
        /// <br/> The value *Any* is used when the requested setting is independent of any particular platform i.e. BackendServices
        /// </summary>
        [NotNull]
        IEnumerable<OperatingSystems> Platforms { get; }

        /// <summary>
        /// Returns the value of the setting.
        /// <br/>  *Null* is used for OptionalNames/References to Client Apps
        /// When the settings Module is not explicitly provided by client, the settings values are embedded
        /// within the EventLog model and the .js event keys
        /// <br/> For example: the inline event:
        ///     // MyEvent {
        ///     //  &inline: true;
        ///     //  room: MyModule.room;
        ///     //  msgId: MyModule.msgType;
        ///     //}
        ///     emit("MyEvent", {room: settings.EventCenter.room, msgId: settings.MyModule.msgType})
        /// That's why a Scoping/Grouping/Hierarchy at the beginning of the Settings Path/Bucket is vital
        /// and a [Company] is needed
        /// i.e. [Company]/[Application]/[ApplicationComponent]/[Module]/[Parameter Name]
        /// </summary>
        [CanBeNull]
        TypedValue Value { get; }

        /// <summary>
        /// Additional/Optional metadata, relevant for this particular SettingValue, e.g. eyeColor: ['brown','blue']
        /// </summary>
        [CanBeNull]
        string Metadata { get; }
    }
}
