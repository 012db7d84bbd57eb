using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;

using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Net
{

    /// <summary>
    /// Extension methods for the WCF-specific <see cref="BasicWcfServiceInfo" /> type.
    /// </summary>
    public static class BasicWcfServiceInfoExtension
    {
        /// <summary>
        /// Build a <see cref="BasicWcfServiceInfo" /> instance from an object instance with interfaces that might
        /// have the <see cref="ServiceContractAttribute" />.
        /// </summary>
        /// <param name="this">The class instance to build the info for.</param>
        /// <param name="name">The name of the service (path addition).</param>
        /// <param name="isHttp">Flag indicating whether the service should support HTTP.</param>
        /// <param name="isWebSockets">Flag indicating whether the service should support Websockets.</param>
        /// <param name="isApi">Flag indicating whether the service (or its children) are exposing APIs (REST or otherwise).</param>
        /// <param name="containedServices">An optional collection of sub services.</param>
        /// <param name="endpointBehaviors">Optional endpoint behaviors, currently not used if a container service.</param>
        [NotNull]
        public static BasicWcfServiceInfo BuildWcfInfo<TServiceContract>(
            [NotNull] this object @this,
            [CanBeNull] string name = null,
            bool isHttp = false,
            bool isWebSockets = false,
            bool? isApi = false,
            [CanBeNull] IEnumerable<BasicWcfServiceInfo> containedServices = null,
            [CanBeNull] IEndpointBehavior[] endpointBehaviors = null)
        {

            // The contract type comes from the type argument alone. Unlike the overload below, the
            // instance's interfaces are not inspected here.
            return new BasicWcfServiceInfo(@this, typeof(TServiceContract))
            {
                IsApi = isApi,
                IsHttp = isHttp,
                IsWebSockets = isWebSockets,
                Name = name,
                EndpointBehaviors = endpointBehaviors,
                ContainedServices = containedServices
            };
        }

        /// <summary>
        /// Build a <see cref="BasicWcfServiceInfo" /> instance from an object instance with interfaces that might
        /// have the <see cref="ServiceContractAttribute" />.
        /// </summary>
        /// <param name="this">The class instance to build the info for.</param>
        /// <param name="name">The name of the service (path addition).</param>
        /// <param name="isHttp">Flag indicating whether the service should support HTTP.</param>
        /// <param name="isWebSockets">Flag indicating whether the service should support Websockets.</param>
        /// <param name="isApi">Flag indicating whether the service (or its children) are exposing APIs (REST or otherwise).</param>
        /// <param name="containedServices">An optional collection of sub services.</param>
        /// <param name="endpointBehaviors">Optional endpoint behaviors, currently not used if a container service.</param>
        [NotNull]
        public static BasicWcfServiceInfo BuildWcfInfo(
            [NotNull] this object @this,
            [CanBeNull] string name = null,
            bool isHttp = false,
            bool isWebSockets = false,
            bool? isApi = false,
            [CanBeNull] IEnumerable<BasicWcfServiceInfo> containedServices = null,
            [CanBeNull] IEndpointBehavior[] endpointBehaviors = null)
        {

            Type svcType;
            try
            {
                // Single throws when no interface carries ServiceContractAttribute and also when
                // more than one does. A null instance throws inside the try as well. All three
                // cases become the ArgumentException below.
                svcType = @this.GetType().GetInterfaces().Single(i => i.GetCustomAttribute<ServiceContractAttribute>() != null);
            }
            catch
            {
                throw new ArgumentException("The supplied instance should have one ServiceContract interface!", nameof(@this));
            }

            return new BasicWcfServiceInfo(@this, svcType)
            {
                IsApi = isApi,
                IsHttp = isHttp,
                IsWebSockets = isWebSockets,
                Name = name,
                EndpointBehaviors = endpointBehaviors,
                ContainedServices = containedServices
            };
        }

        /// <summary>
        /// Flatten instance's tree structure into a sequential list with minimal information, as an IEnumerable.
        /// </summary>
        [NotNull]
        public static IEnumerable<BasicWcfServiceInfo> Flatten([NotNull] this BasicWcfServiceInfo structuredWcfServiceInfo)
        {
            var ret = new List<BasicWcfServiceInfo>();

            // The root is called with an empty path, so it keeps its own Name as is, even when
            // that is null.
            void Recurse(BasicWcfServiceInfo info, string path = "")
            {
                // Worked example: a root named "api" with child "users" gives "api/users". A child
                // with a blank name takes the parent's path, "api". A null or empty parent path
                // makes the child's name stand alone.
                var name = string.IsNullOrEmpty(path) ? info.Name : string.IsNullOrWhiteSpace(info.Name) ? path : $"{path}/{info.Name}";

                // Only nodes with an instance are emitted. A pure container contributes nothing
                // but its name to the paths of its descendants.
                if (info.Instance != null)
                {
                    // The combined path is written to the copy from Clone, so the Name values in
                    // the input tree stay as they were.
                    var scrubbedCopy = info.Clone();
                    scrubbedCopy.Name = name;
                    ret.Add(scrubbedCopy);
                }

                // A node is added before its children are visited, so every parent precedes its
                // descendants in the result.
                info.ContainedServices?.ForEach(c => Recurse(c, name));
            }
            Recurse(structuredWcfServiceInfo, "");
            return ret;
        }
    }
}
