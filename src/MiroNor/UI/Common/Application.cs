/*
 * Declares the "UI" application definition and exposes one static setup object for it. The setup
 * registers factories for the markdown renderer and the UI culture feature. It lists the web API
 * client and the culture feature as required services. On Initialize it resolves both and passes
 * the culture feature to the client's WithAccessLanguage. Shutdown has no work to do.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.UI.Common.Extensions;
using MiroNor.UI.Common.Localization;
using MiroNor.UI.Common.Markdown;
using MiroNor.Common.Application;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Extensions;
using MiroNor.Common.Net.Http;

namespace MiroNor.UI.Common
{
    public sealed class Application : IAppDefinition
    {
        public string ApplicationKey => "UI";

        /// <summary>
        /// Created once per type, so every reader of Setup gets the same AppSetup wrapping one
        /// Application instance.
        /// </summary>
        public static IAppSetup Setup { get; } = new AppSetup(new Application());

        private class AppSetup : IAppSetup
        {
            public AppSetup(IAppDefinition appDefinition)
            {
                Definition = appDefinition;
            }

            public IAppDefinition Definition { get; }
            public IEnumerable<Type> RequiredServices => new[]
            {
                typeof(IWebApiClient),
                typeof(IUiCultureFeature)
            };
            /// <summary>
            /// Returns null rather than an empty sequence, so whoever reads it must handle null.
            /// </summary>
            public IEnumerable<Type> DemandedServices => null;

            public Task RegisterServices(IServiceContainerBuilder builder)
            {
                // Both factories ignore the locator they are given; each call builds a new object
                // with no dependencies.
                builder.RegisterService<IMarkdownRenderer>((locator) => new MarkdownRenderer());
                builder.RegisterService<IUiCultureFeature>((locator) => new UiCultureFeature());
                return TaskEx.Completed;
            }

            public Task Initialize(IServiceLocator serviceLocator, CancellationToken cancellation = default)
            {
                // Both lookups sit in using blocks, so the returned objects are disposed when the
                // block ends, after the culture feature has been handed to the client.
                using (var apiClient = serviceLocator.GetService<IWebApiClient>())
                using (var cultureService = serviceLocator.GetService<IUiCultureFeature>())
                {
                    apiClient.Instance.WithAccessLanguage(cultureService.Instance);
                }
                return TaskEx.Completed;
            }

            /// <summary>
            /// Performs no teardown and completes at once; the cancellation token is not used.
            /// </summary>
            public Task Shutdown(IServiceLocator serviceLocator, CancellationToken cancellation = default)
            {
                return TaskEx.Completed;
            }
        }
    }
}
