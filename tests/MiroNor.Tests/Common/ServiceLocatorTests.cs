/*
 * Exercises the two service containers with small local types: plain Greeter instances, a
 * LoudGreeter decorator that upper-cases its inner greeting and adds a '!', a StartupService that
 * counts its creations, and a DomainService that records the domain it was built for.
 * SimpleServiceLocator tests cover instances, cached factories, decoration through ExtendService,
 * lookup by assignable type and creation at startup. DomainServiceContainer tests check that each
 * domain gets and keeps its own instance, and that extensions reach existing and future ones.
 */
using System;
using System.Linq;
using MiroNor.Common;
using MiroNor.Common.Dependencies;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class ServiceLocatorTests
    {
        public interface IGreeter
        {
            string Greet();
        }

        private sealed class Greeter : IGreeter
        {
            public string Greet() => "hello";
        }

        private sealed class LoudGreeter : IGreeter
        {
            private readonly IGreeter _inner;
            public LoudGreeter(IGreeter inner) => _inner = inner;
            public string Greet() => _inner.Greet().ToUpperInvariant() + "!";
        }

        private sealed class StartupService : IInstantiateAtStartup
        {
            /// <summary>
            /// Static, so it counts across every locator and test; readers compare with a value
            /// taken beforehand.
            /// </summary>
            public static int Created;
            public StartupService() => Created++;
        }

        private sealed class DomainService
        {
            public DomainService(Huid domain) => Domain = domain;
            public Huid Domain { get; }
        }

        [Fact]
        public void RegisteredServicesResolveAndAFactoryRunsOnce()
        {
            var locator = new SimpleServiceLocator().Register<IGreeter>(new Greeter());
            var factoryCalls = 0;
            locator.RegisterFactory<Greeter>(l =>
            {
                factoryCalls++;
                return new Greeter();
            });

            Assert.Equal("hello", locator.GetService<IGreeter>().Instance.Greet());
            // Both resolves return the same object and the factory ran once, so a factory result
            // is cached.
            Assert.Same(locator.GetService<Greeter>().Instance, locator.GetService<Greeter>().Instance);
            Assert.Equal(1, factoryCalls);
            // An unregistered type gives a handle whose Instance is null rather than an exception.
            Assert.Null(locator.GetService<StartupService>().Instance);
            Assert.False(locator.Supports<StartupService>());
        }

        [Fact]
        public void ExtendServiceDecoratesTheRegisteredService()
        {
            IServiceContainer container = new SimpleServiceLocator();
            container.RegisterService<IGreeter>(new Greeter());

            Assert.True(container.ExtendService<IGreeter>((locator, greeter) => new LoudGreeter(greeter)));

            Assert.Equal("HELLO!", container.GetService<IGreeter>().Instance.Greet());

            // extending a resolved service decorates it once more, not the earlier decorators again
            container.ExtendService<IGreeter>((locator, greeter) => new LoudGreeter(greeter));
            // Each LoudGreeter adds one '!', so two decorators over 'hello' give 'HELLO!!'.
            Assert.Equal("HELLO!!", container.GetService<IGreeter>().Instance.Greet());

            container = new SimpleServiceLocator();
            // Registering a lifetime factory instead of an instance must still accept the
            // decorator.
            container.RegisterService<IGreeter>(() => LifeTimeInstance.Constant<IGreeter>(new Greeter())); // a lifetime factory
            Assert.True(container.ExtendService<IGreeter>((locator, greeter) => new LoudGreeter(greeter)));
            Assert.Equal("HELLO!", container.GetService<IGreeter>().Instance.Greet());
        }

        [Fact]
        public void GetServicesOfTypeFindsServicesRegisteredUnderDerivedTypes()
        {
            var locator = new SimpleServiceLocator()
                .Register<Greeter>(new Greeter())
                .Register<IGreeter>(new Greeter())
                .Register<DomainService>(new DomainService(Huid.Root));

            var greeters = locator.GetServicesOfType<IGreeter>().Select(s => s.Instance).ToList();

            // The Greeter and IGreeter registrations both count; the DomainService one does not.
            Assert.Equal(2, greeters.Count);
            Assert.All(greeters, g => Assert.Equal("hello", g.Greet()));
        }

        [Fact]
        public void InstantiateDependenciesAtStartupCreatesTheMarkedServices()
        {
            var locator = new SimpleServiceLocator().RegisterFactory<StartupService>(l => new StartupService());
            // Read just before the startup call, so the count shows only what that call created.
            var before = StartupService.Created;

            locator.InstantiateDependenciesAtStartup();

            Assert.Equal(before + 1, StartupService.Created);
        }

        [Fact]
        public void DomainContainerGivesEachDomainItsOwnInstance()
        {
            IDomainServiceContainer container = new DomainServiceContainer();
            var domainA = new Huid(Huid.Customers, 8, 1);
            var domainB = new Huid(Huid.Customers, 8, 2);
            Assert.True(container.RegisterService<DomainService>((domain, locator) => new DomainService(domain)));
            // A second registration for the same type is refused and the first factory stays, as
            // the domain checks below show.
            Assert.False(container.RegisterService<DomainService>((domain, locator) => null));

            var lookup = container.GetDomainLookup<DomainService>().Instance;
            // The lookup is indexed by the Guid form of the domain Huid and yields that domain's
            // instance.
            var a = lookup[(Guid)domainA];

            Assert.Equal(domainA, a.Domain);
            // ForDomain returns the same instance the lookup gave, so each domain keeps one.
            Assert.Same(a, container.ForDomain(domainA).GetService<DomainService>().Instance);
            Assert.Equal(domainB, container.ForDomain(domainB).GetService<DomainService>().Instance.Domain);
        }

        [Fact]
        public void DomainContainerExtendsCreatedAndFutureInstances()
        {
            IDomainServiceContainer container = new DomainServiceContainer();
            var domainA = new Huid(Huid.Customers, 8, 3);
            var domainB = new Huid(Huid.Customers, 8, 4);
            container.RegisterService<IGreeter>((domain, locator) => new Greeter());
            var created = container.GetService<IGreeter>(domainA).Instance;

            Assert.True(container.ExtendService<IGreeter>((domain, locator, greeter) => new LoudGreeter(greeter)));

            Assert.Equal("HELLO!", container.GetService<IGreeter>(domainA).Instance.Greet());
            Assert.Equal("HELLO!", container.GetService<IGreeter>(domainB).Instance.Greet());
            // The reference taken before extending is still the plain Greeter: the container hands
            // out a decorated instance rather than changing the old one.
            Assert.IsType<Greeter>(created);
        }

        [Fact]
        public void DomainContainerFindsNoInstanceRegisteredForAnotherDomain()
        {
            var container = new DomainServiceContainer();
            Assert.True(container.RegisterService(new Huid(Huid.Customers, 8, 5), new Greeter()));

            // An instance registered for one domain is not found under another, giving a null
            // Instance.
            Assert.Null(container.GetService<Greeter>(new Huid(Huid.Customers, 8, 6)).Instance);
        }
    }
}
