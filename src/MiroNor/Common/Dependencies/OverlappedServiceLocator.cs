/*
 * Layers a private overlay locator over a base locator, so services can be added or replaced
 * without changing the base. Single lookups and support checks try the overlay first and fall back
 * to the base, while lists of services join both. Every registration, deregistration and extension
 * goes to the overlay only. Factories registered here are given this combined locator, so the
 * services they resolve can come from either layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Common.Dependencies
{
    /// <summary>
    /// An implementation of <see cref="IServiceLocatorAndInquiry" /> which uses a <see cref="IServiceLocator" /> as base implementation.
    /// </summary>
    public sealed class OverlappedServiceLocator : IServiceLocatorAndInquiry
    {
        /// <summary>
        /// Base locator used for lookups. With the first constructor it is the same object as the
        /// inquiry field.
        /// </summary>
        private readonly IServiceLocator _baseLocator;
        /// <summary>
        /// Null when the base locator does not implement the inquiry interface, which limits
        /// Supports to the overlay.
        /// </summary>
        private readonly IServiceLocatorAndInquiry _baseInquiry;

        /// <summary>
        /// Overlay that receives all registrations, so the base locator is never modified through
        /// this class.
        /// </summary>
        private readonly SimpleServiceLocator _overlappedLocator = new SimpleServiceLocator();

        /// <summary>
        /// Creates a new instance of the <see cref="OverlappedServiceLocator" /> class.
        /// </summary>
        /// <param name="baseLocator">The underlying service locator/inquiry.</param>
        public OverlappedServiceLocator(IServiceLocatorAndInquiry baseLocator)
        {
            _baseInquiry = baseLocator;
            _baseLocator = baseLocator;
        }
        
        /// <summary>
        /// Creates a new instance of the <see cref="OverlappedServiceLocator" /> class.
        /// </summary>
        /// <param name="baseLocator">The underlying service locator.</param>
        public OverlappedServiceLocator(IServiceLocator baseLocator)
        {
            _baseLocator = baseLocator;
            // The as cast yields null instead of throwing when the base cannot answer Supports
            // queries.
            _baseInquiry = baseLocator as IServiceLocatorAndInquiry;
        }

        #region Implementation of IServiceLocator

        /// <see cref="IServiceLocator.GetService{TService}" />
        public ILifeTimeInstance<TService> GetService<TService>() where TService : class
        {
            // A type registered in the overlay shadows the base locator for single lookups.
            if (!_overlappedLocator.Supports<TService>())
                return _baseLocator.GetService<TService>();
            return _overlappedLocator.GetService<TService>();
        }

        /// <see cref="IServiceLocator.GetServicesOfType{TService}" />
        public IEnumerable<ILifeTimeInstance<TService>> GetServicesOfType<TService>() where TService : class
        {
            // Nothing is shadowed here. Overlay instances come first, and a type registered in
            // both layers yields entries from each.
            return _overlappedLocator.GetServicesOfType<TService>().Concat(_baseLocator.GetServicesOfType<TService>());
        }

        #endregion

        #region Implementation of IServiceLocatorInquiry

        /// <see cref="IServiceLocatorInquiry.Supports{TService}" />
        public bool Supports<TService>()
        {
            if (_overlappedLocator.Supports<TService>())
                return true;
            // Without an inquiry object, only overlay registrations count as supported.
            return _baseInquiry != null && _baseInquiry.Supports<TService>();
        }

        /// <see cref="IServiceLocatorInquiryNonGeneric.Supports{TService}" />
        public bool Supports(Type serviceType)
        {
            if (_overlappedLocator.Supports(serviceType))
                return true;
            // Same fallback rule as the generic overload.
            return _baseInquiry != null && _baseInquiry.Supports(serviceType);
        }

        #endregion        

        #region Implementation of IServiceContainerBuilder

        /// <see cref="IServiceContainerBuilder.RegisterService{TService}(System.Func{ILifeTimeInstance{TService}})" />
        public bool RegisterService<TService>(Func<ILifeTimeInstance<TService>> factory) where TService : class
        {
            return ((IServiceContainerBuilder)_overlappedLocator).RegisterService(factory);
        }

        /// <see cref="IServiceContainerBuilder.RegisterService{TService}(System.Func{MiroNor.Common.Dependencies.IServiceLocator,TService})" />
        public bool RegisterService<TService>(Func<IServiceLocator, TService> factory) where TService : class
        {
            // The factory receives this combined locator, not the inner one, so it can resolve
            // dependencies from both layers.
            return ((IServiceContainerBuilder)_overlappedLocator).RegisterService<TService>(l=>factory(this));
        }

        /// <see cref="IServiceContainerBuilder.RegisterService{TService}(TService)" />
        public bool RegisterService<TService>(TService instance) where TService : class
        {
            return ((IServiceContainerBuilder)_overlappedLocator).RegisterService(instance);
        }

        /// <see cref="IServiceContainerBuilder.DeregisterService{TService}" />
        public bool DeregisterService<TService>() where TService : class
        {
            // Only overlay registrations can be removed. Services from the base locator stay
            // reachable.
            return ((IServiceContainerBuilder)_overlappedLocator).DeregisterService<TService>();
        }
            
        /// <see cref="IServiceContainerBuilder.ExtendService{TService}" />            
        public bool ExtendService<TService>(Func<IServiceLocator, TService, TService> factory) where TService : class
        {
            // As with factory registration, the extension receives this combined locator rather
            // than the overlay.
            return ((IServiceContainerBuilder)_overlappedLocator).ExtendService<TService>((l,s)=>factory(this,s));
        }


        #endregion
    }
}
