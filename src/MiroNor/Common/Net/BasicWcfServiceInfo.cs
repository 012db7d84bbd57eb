using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel.Description;

using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Net
{

    /// <summary>
    /// Represents the URI and address of a WCF service within the host.
    /// </summary>
    public sealed class BasicWcfServiceInfo
    {
        private string _name;
        private bool _isHttp;
        /// <summary>
        /// It defaults to false, but null can also be set.
        /// </summary>
        [CanBeNull] public bool? IsApi { get; set; } = false;

        private bool _isWebSockets;
        /// <summary>
        /// Children are kept with their names. Add matches names ignoring case, and a service and a
        /// container may share a name.
        /// </summary>
        private readonly List<KeyValuePair<string, BasicWcfServiceInfo>> _containedServices = new List<KeyValuePair<string, BasicWcfServiceInfo>>();

        /// <summary>
        /// With no instance and no name, this is an unnamed container.
        /// </summary>
        internal BasicWcfServiceInfo()
        {
            Name = "";
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        public BasicWcfServiceInfo([NotNull] object instance, [CanBeNull] Type serviceContract = null)
            : this()
        {
            Instance = instance ?? throw new ArgumentNullException(nameof(instance));
            ServiceContract = serviceContract;
        }

        [NotNull]
        public string Name
        {
            get => _name;
            // Null is stored as "", so Name is never null.
            set => _name = value ?? "";
        }

        [CanBeNull]
        public object Instance { get; }

        [CanBeNull]
        public Type ServiceContract { get; }

        /// <summary>
        /// HTTP and WebSockets exclude each other. Setting one to true clears the other; setting
        /// false leaves the other alone.
        /// </summary>
        public bool IsHttp
        {
            get => _isHttp;
            set
            {
                _isHttp = value;
                if (value) _isWebSockets = false;
            }
        }


        public bool IsWebSockets
        {
            get => _isWebSockets;
            set
            {
                _isWebSockets = value;
                if (value) _isHttp = false;
            }
        }

        [CanBeNull]
        public IEndpointBehavior[] EndpointBehaviors { get; set; }

        [NotNull]
        public IEnumerable<BasicWcfServiceInfo> ContainedServices
        {
            // Names are not exposed here; each child carries its own Name.
            get => _containedServices.Select(kvp => kvp.Value);
            set
            {
                // The setter goes through Add, so the same merging and name checks apply. Null
                // leaves no children.
                _containedServices.Clear();
                value?.ForEach(Add);
            }
        }

        public void Add([NotNull] BasicWcfServiceInfo containedService)
        {
            if (containedService == null) throw new ArgumentNullException(nameof(containedService));
            // An unnamed container is flattened: its children are added here. An unnamed service
            // is rejected.
            if (string.IsNullOrWhiteSpace(containedService.Name))
            {
                if (containedService.ServiceContract == null)
                    containedService._containedServices.Select(kvp => kvp.Value).ForEach(Add);
                else
                    throw new ArgumentException("A child should have a name!", nameof(containedService));

                return;
            }

            var unContainedInstance = _containedServices.FirstOrDefault(kvp => kvp.Value.ServiceContract != null && kvp.Key.Equals(containedService.Name, StringComparison.InvariantCultureIgnoreCase)).Value;
            var containerUnit = _containedServices.FirstOrDefault(kvp => kvp.Value.ServiceContract == null && kvp.Key.Equals(containedService.Name, StringComparison.InvariantCultureIgnoreCase)).Value;

            if (containedService.ServiceContract != null)
            {
                // Two services may not share a name, ignoring case.
                if (unContainedInstance != null) throw new ArgumentException("A child service should have a unique name!", nameof(containedService));

                _containedServices.Add(new KeyValuePair<string, BasicWcfServiceInfo>(containedService.Name, containedService));
            }
            else
            {
                // A named container is never stored itself. Its children are merged into the
                // container of that name, which is created the first time, so "v1" and "V1" end up
                // as one "v1".
                if (containerUnit == null)
                {
                    containerUnit = NewContainer(containedService.Name);
                    _containedServices.Add(new KeyValuePair<string, BasicWcfServiceInfo>(containedService.Name, containerUnit));
                }
                containedService.ContainedServices.ForEach(containerUnit.Add);
            }
        }

        /// <summary>
        /// Get a deep clone of this instance.
        /// </summary>
        [NotNull]
        public BasicWcfServiceInfo Clone()
        {
            // The instance and contract are shared, not copied; the tree of infos is copied.
            var result = Instance == null ? new BasicWcfServiceInfo() : new BasicWcfServiceInfo(Instance, ServiceContract);
            result.Name = Name;
            result.IsApi = IsApi;
            result.IsHttp = IsHttp;
            result.IsWebSockets = IsWebSockets;
            // Only the array is copied; the behaviors in it are shared.
            result.EndpointBehaviors = (IEndpointBehavior[]) EndpointBehaviors?.Clone();
            // The setter enumerates this at once through Add, so the lazy Select is not kept.
            result.ContainedServices = _containedServices.Select(c => c.Value.Clone());
            return result;
        }

        /// <summary>
        /// Get a deep clone of this instance with the provided name.
        /// </summary>
        [NotNull]
        public BasicWcfServiceInfo WithName([NotNull] string name)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name));

            // A named node is wrapped: "svc".WithName("1.0") gives container "1.0" holding a clone
            // named "svc". An unnamed node is a renamed clone.
            if (!string.IsNullOrWhiteSpace(Name))
                return NewContainer(name, Clone());

            var result = Clone();
            result.Name = name;
            return result;
        }

        /// <summary>
        /// Gets a deep clone of this instance with the service's route hint as its name.
        /// </summary>
        public BasicWcfServiceInfo WithRoutePrefix()
        {
            // Without its own contract, this uses only the first child's contract.
            var serviceType = ServiceContract ?? _containedServices.Select(cs => cs.Value.ServiceContract).FirstOrDefault();
            // When there is no contract or no hint, this instance itself is returned, not a clone.
            if (serviceType == null) return this;

            var routeHint = RouteHintAttribute.GetValue(serviceType);
            return string.IsNullOrWhiteSpace(routeHint) ? this : WithName(routeHint);
        }

        /// <summary>
        /// Gets a deep clone of this instance with the service's route hint as its name.
        /// </summary>
        public BasicWcfServiceInfo WithRoutePrefix<TServiceContract>()
        {
            var routeHint = RouteHintAttribute.GetValue<TServiceContract>();
            return string.IsNullOrWhiteSpace(routeHint) ? this : WithName(routeHint);
        }

        /// <summary>
        /// Gets a deep clone of this instance with the provided name injected and the original
        /// name moved into a child.
        /// </summary>
        [NotNull]
        public BasicWcfServiceInfo InjectRoutePrefix<TServiceContract>()
        {
            var name = RouteHintAttribute.GetValue<TServiceContract>();
            // Without a hint this instance is returned unchanged.
            if (string.IsNullOrWhiteSpace(name)) return this;

            if (ServiceContract == null)
            {
                if (string.IsNullOrEmpty(Name))
                {
                    // This is a container of contained services 

                    var result = NewContainer();
                    // In an unnamed container the prefix is pushed down into every child.
                    foreach (var svcInfo in ContainedServices.Select(svc => svc.InjectRoutePrefix<TServiceContract>()))
                        result.Add(svcInfo);
                    return result;
                }

                // This is a container with a unique name,
                // inject the route name as a new container name
                var inject = Clone();
                inject.Name = name;
                return NewContainer(Name, inject);
            }

            // An unnamed service simply takes the hint as its name. A named one, e.g. "svc" with
            // hint "api", becomes container "svc" holding a clone named "api".
            if (string.IsNullOrEmpty(Name))
                return WithName(name);
            else
            {
                // The current svc has a unique name, so inject a container with the new name
                // and the current as one of its members
                var inject = Clone();
                inject.Name = name;
                return NewContainer(Name, inject);
            }
        }

        /// <summary>
        /// Create a new instance where the service instance and service contract are supplied for one specific minor version 
        /// of the service. Additionally a name is injected into the path for the specified version.
        /// </summary>
        [NotNull]
        public BasicWcfServiceInfo WithVersions(bool includeBaseVersions = true)
        {
            // Version 2.3 with base versions gives 2.3, 2.2, 2.1 and 2.0, each a named copy under
            // one unnamed container. With no versions this instance is returned.
            var versions = GetVersionedPaths(ServiceContract, includeBaseVersions);
            return versions.Count > 0 ? NewContainer(versions.Select(WithName).ToArray()) : this;
        }

        /// <summary>
        /// Add a new instance to this one where the new instance has version information set through <see cref="VersionAttribute" />
        /// </summary>
        public BasicWcfServiceInfo AddVersion(Version version, object instance, Type serviceContract)
        {
            // Only a container may take versions.
            if (ServiceContract != null) throw new ArgumentException();

            // Only major and minor are used: 1.4.2 gives "1.4".
            var name = $"{version.Major}.{version.Minor}";
            // Removing the old entry first lets a version be replaced instead of failing the
            // unique-name check.
            _containedServices.RemoveAll(kvp => kvp.Key.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            Add(new BasicWcfServiceInfo(instance, serviceContract).WithName(name));
            return this;
        }

        /// <summary>
        /// Create a wrapper object around the supplied instances.
        /// </summary>
        [NotNull]
        public static BasicWcfServiceInfo NewContainer(params BasicWcfServiceInfo[] containedServices) =>
            new BasicWcfServiceInfo { ContainedServices = containedServices };

        /// <summary>
        /// Create a wrapper object around the supplied instances, with a name injected.
        /// </summary>
        [NotNull]
        public static BasicWcfServiceInfo NewContainer(string name, params BasicWcfServiceInfo[] containedServices) =>
            new BasicWcfServiceInfo { Name = name, ContainedServices = containedServices };

        /// <summary>
        /// If no service contract is set and there is only one contained service, returns the minimized containee;
        /// otherwise a clone of this instance without a name.
        /// </summary>
        [NotNull]
        public BasicWcfServiceInfo WithMinimizedPath()
        {
            // Chains of single-child containers collapse to the innermost node, which is returned
            // as a clone with its name cleared.
            if (ServiceContract == null && _containedServices.Count == 1)
                return _containedServices[0].Value.WithMinimizedPath();

            var clone = Clone();
            clone.Name = "";
            return clone;
        }

        /// <summary>
        /// Gets all the versioned names for a service contract that is decorated with a version attribute.
        /// </summary>
        [NotNull]
        private static ICollection<string> GetVersionedPaths([CanBeNull] Type serviceType, bool includeBaseVersions = true)
        {
            // A set keeps paths unique when version ranges overlap.
            var result = new HashSet<string>();
            if (serviceType == null) return result;

            foreach (var version in VersionAttribute.GetValues(serviceType))
            {
                // Either every minor down to 0, or only the declared minor.
                var lowerBound = includeBaseVersions ? 0 : version.Minor;
                for (var i = version.Minor; i >= lowerBound; i--)
                    result.Add($"{version.Major}.{i}");
            }
            return result;
        }
    }
}
