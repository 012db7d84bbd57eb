using System;
using System.Reflection;

namespace MiroNor.Common.Reflection
{
    /// <summary>
    /// A source of assemblies that <see cref="AssemblyResolver"/> asks when the runtime cannot find one.
    /// </summary>
    public interface IAssemblyResolver
    {
        /// <summary>
        /// Returns the best assembly this source has for <paramref name="request"/>, or <c>null</c>.
        /// </summary>
        IAssemblyResolveCandidate TryResolve(AppDomain domain, AssemblyName request);
    }

    /// <summary>
    /// An assembly found by an <see cref="IAssemblyResolver"/>, loaded only when chosen.
    /// </summary>
    public interface IAssemblyResolveCandidate
    {
        /// <summary>
        /// Lets candidates from several sources be compared before any of them is loaded.
        /// </summary>
        AssemblyName Name { get; }

        Assembly GetAssembly();
    }
}
