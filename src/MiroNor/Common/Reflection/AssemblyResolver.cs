/*
 * Resolves failed assembly loads in an AppDomain by asking registered IAssemblyResolver instances
 * for candidates and picking one by name and version. AssemblyResolver.For builds one resolver per
 * domain, and that resolver hooks the domain's resolve events. Register or RegisterDefault then
 * fill its ordered resolver list. An exact name-and-version match wins at once; otherwise
 * IsBetterCandidate keeps the best compatible version. AlreadyLoadedAssemblyResolver applies the
 * same rules to the assemblies already loaded in the domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MiroNor.Common.Reflection
{
    public sealed class AlreadyLoadedAssemblyResolver : IAssemblyResolver
    {
        private static readonly AlreadyLoadedAssemblyResolver _instance;

        static AlreadyLoadedAssemblyResolver()
        {
            _instance = new AlreadyLoadedAssemblyResolver();
        }

        private AlreadyLoadedAssemblyResolver()
        {
        }

        public static AlreadyLoadedAssemblyResolver Instance { get { return _instance; } }

        /// <summary>
        /// Returns at the first exact match among the loaded assemblies. Otherwise
        /// IsBetterCandidate advances best through its ref parameter, and result ends as the last
        /// assembly it accepted, or null if none matched.
        /// </summary>
        public IAssemblyResolveCandidate TryResolve(AppDomain domain, AssemblyName request)
        {
            var result = default(Assembly);
            var best = default(AssemblyName);
            foreach (var assembly in domain.GetAssemblies())
            {
                var name = assembly.GetName();
                if (AssemblyResolver.IsExactMatch(request, name))
                {
                    return new Candidate(assembly);
                }
                if (AssemblyResolver.IsBetterCandidate(request, name, ref best))
                {
                    result = assembly;
                }

            }

            return (result == null) ? null : new Candidate(result);
        }

        private sealed class Candidate : IAssemblyResolveCandidate
        {
            private readonly Assembly _assembly;

            public Candidate(Assembly assembly)
            {
                _assembly = assembly;
            }

            public AssemblyName Name { get { return _assembly.GetName(); } }

            public Assembly GetAssembly()
            {
                return _assembly;
            }
        }
    }

    public sealed class AssemblyResolver
    {
        /// <summary>
        /// GetValue may run CreateLazy more than once under a race, but only the stored Lazy is
        /// evaluated. So each domain gets one resolver and one set of event handlers.
        /// </summary>
        private static readonly ConditionalWeakTable<AppDomain, Lazy<AssemblyResolver>> Instances = new ConditionalWeakTable<AppDomain, Lazy<AssemblyResolver>>();
        private readonly AppDomain _domain;
        private readonly List<IAssemblyResolver> _resolvers = new List<IAssemblyResolver>();

        private AssemblyResolver(AppDomain domain)
        {
            _domain = domain;
            _domain.AssemblyResolve += OnAssemblyResolve;
            _domain.ReflectionOnlyAssemblyResolve += OnAssemblyResolve;
        }

        public static AssemblyResolver For(AppDomain domain)
        {
            if (domain == null)
            {
                throw new ArgumentNullException("domain");
            }

            return Instances.GetValue(domain, CreateLazy).Value;
        }

        private static Lazy<AssemblyResolver> CreateLazy(AppDomain domain)
        {
            return new Lazy<AssemblyResolver>(() => new AssemblyResolver(domain));
        }

        public static AssemblyResolver CurrentDomain { get { return For(AppDomain.CurrentDomain); } }

        /// <summary>
        /// Loaded assemblies are asked first, so an exact match there is returned before
        /// DirectoryAssemblyResolver.ExecutingAssembly is queried.
        /// </summary>
        public void RegisterDefault()
        {
            Register(AlreadyLoadedAssemblyResolver.Instance);
            Register(DirectoryAssemblyResolver.ExecutingAssembly);
        }

        /// <summary>
        /// List.Contains uses Equals, so registering the same instance twice, for example by
        /// calling RegisterDefault again, changes nothing.
        /// </summary>
        public void Register(IAssemblyResolver resolver)
        {
            if (!_resolvers.Contains(resolver))
            {
                _resolvers.Add(resolver);
            }
        }

        /// <summary>
        /// Acts as a wildcard: IsMatch accepts it on either side. IsBetterCandidate prefers it over
        /// any non-exact candidate and never replaces a best that carries it.
        /// </summary>
        public static readonly Version DebugVersion = new Version(99, 99, 99, 99);

        /// <summary>
        /// Select is lazy, so resolvers run in registration order and querying stops at the first
        /// exact match; null means no candidate was found.
        /// </summary>
        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var request = new AssemblyName(args.Name);
            var result = default(IAssemblyResolveCandidate);
            var best = default(AssemblyName);
            foreach (var candidate in _resolvers.Select(r => TryResolve(r, request)).Where(c => c != null))
            {
                if (IsExactMatch(request, candidate.Name))
                {
                    return candidate.GetAssembly();
                }
                else
                {
                    if (IsBetterCandidate(request, candidate.Name, ref best))
                    {
                        result = candidate;
                        best = candidate.Name;
                    }
                }
            }

            return (result == null) ? null : result.GetAssembly();
        }

        /// <summary>
        /// Exceptions become null so one failing resolver does not stop the others from being
        /// asked.
        /// </summary>
        private IAssemblyResolveCandidate TryResolve(IAssemblyResolver r, AssemblyName request)
        {
            try
            {
                return r.TryResolve(_domain, request);
            }
            catch (Exception)
            {
                // The one who raised or is aggregating resolving failures should be elsewhere in the stack.
                return null;
            }
        }

        /// <summary>
        /// Example for request 1.2: with best 1.3, candidate 1.5 replaces it, another 1.3 does not
        /// (ties keep the earlier one), and 2.0 fails IsMatch. A best that is exact or carries
        /// DebugVersion is final.
        /// </summary>
        public static bool IsBetterCandidate(AssemblyName request, AssemblyName candidate, ref AssemblyName bestCandidate)
        {
            if (!IsMatch(request, candidate))
            {
                return false;
            }

            if (bestCandidate == null)
            {
                return ReplaceBestCandidate(candidate, out bestCandidate);
            }

            if (IsExactMatch(request, bestCandidate))
            {
                return false;
            }

            if (IsExactMatch(request, candidate))
            {
                return ReplaceBestCandidate(candidate, out bestCandidate);
            }

            if (bestCandidate.Version == DebugVersion)
            {
                return false;
            }

            if (candidate.Version != DebugVersion && bestCandidate.Version >= candidate.Version)
            {
                return false;
            }

            return ReplaceBestCandidate(candidate, out bestCandidate);
        }

        private static bool ReplaceBestCandidate(AssemblyName candidate, out AssemblyName bestCandidate)
        {
            bestCandidate = candidate;
            return true;
        }

        public static bool IsMatch(AssemblyName request, AssemblyName candidate)
        {
            return request.Name == candidate.Name
                && IsMatch(request.Version, candidate.Version);
        }

        public static bool IsMatch(Version request, Version candidate)
        {
            if (request == null || request == DebugVersion || candidate == DebugVersion)
            {
                return true;
            }

            return request.Major == candidate.Major
                && request.Minor <= candidate.Minor;
        }

        public static bool IsExactMatch(AssemblyName request, AssemblyName candidate)
        {
            return request.Name == candidate.Name
                && request.Version == candidate.Version;
        }
    }
}
