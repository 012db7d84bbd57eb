using System;

namespace MiroNor.Common.Dependencies
{
    /// <summary>
    /// Tells whether a service type is registered.
    /// </summary>
    public interface IServiceLocatorInquiryNonGeneric
    {
        /// <summary>
        /// Lets a caller test a type known only at run time.
        /// </summary>
        bool Supports(Type serviceType);
    }

    /// <summary>
    /// Tells whether a service type is registered.
    /// </summary>
    public interface IServiceLocatorInquiry : IServiceLocatorInquiryNonGeneric
    {
        /// <summary>
        /// SimpleServiceLocator forwards this to Supports(typeof(TService)), so both forms agree.
        /// </summary>
        bool Supports<TService>();
    }

    /// <summary>
    /// A service container that tells which services it has.
    /// </summary>
    public interface IServiceLocatorAndInquiry : IServiceContainer, IServiceLocatorInquiry
    {
    }
}
