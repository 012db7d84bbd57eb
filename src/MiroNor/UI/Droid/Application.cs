/*
 * Supplies the Android-side app setup. It declares a dependency on the Android Context and
 * registers no services of its own. During initialization it installs the process-wide default
 * Markdown style, with three font faces, two colors and a font size read from an Android dimension
 * resource. Shutdown does nothing, and the setup reuses the app definition of the shared UI setup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.Common.Application;
using MiroNor.Common.Dependencies;
using System.Threading;
using Android.Content;
using MiroNor.Common;
using MiroNor.Common.BaseColor;
using MiroNor.Common.Extensions;
using MiroNor.UI.Common.Markdown;
using MiroNor.UI.Droid.Extensions;

namespace MiroNor.UI.Droid
{
    public static class Application
    {
        private class AppSetup : IAppSetup
        {
            public AppSetup(IAppDefinition appDefinition)
            {
                Definition = appDefinition;
            }

            public IAppDefinition Definition { get; }

            /// <summary>
            /// Initialize resolves this service, so it is declared here as required.
            /// </summary>
            public IEnumerable<Type> RequiredServices { get; } = new[] { typeof(Context) };

            public IEnumerable<Type> DemandedServices => null;

            /// <summary>
            /// Nothing is registered; returning an already completed task lets callers await every
            /// setup step the same way.
            /// </summary>
            public Task RegisterServices(IServiceContainerBuilder builder)
            {
                return TaskEx.Completed;
            }

            public Task Initialize(IServiceLocator serviceLocator, CancellationToken cancellation = new CancellationToken())
            {
                // The resolved handle is disposed when this block ends, so the font size must be
                // read from it inside the block.
                using (var context = serviceLocator.GetService<Context>())
                {
                    // Replaces the shared default style. Each font's Src points at a file under
                    // res/fonts, where the regular and bold faces are .otf and the italic face is
                    // .ttf. The size comes from the defaultTextSize dimension, read through the
                    // Android context.
                    MarkdownStyle.Default = new MarkdownStyle
                    {
                        RegularFont = new MarkdownStyle.FontFamily
                        {
                            Name = "Main_Regular",
                            FontFace = new MarkdownStyle.FontFace
                            {
                                FontFamily = "Main_Regular",
                                Src = $"url('res/fonts/Main_Regular.otf')"
                            }
                        },
                        BoldFont = new MarkdownStyle.FontFamily
                        {
                            Name = "Main_Bold",
                            FontFace = new MarkdownStyle.FontFace
                            {
                                FontFamily = "Main_Bold",
                                Src = $"url('res/fonts/Main_Bold.otf')"
                            }
                        },
                        ItalicFont = new MarkdownStyle.FontFamily
                        {
                            Name = "Secondary_Italic",
                            FontFace = new MarkdownStyle.FontFace
                            {
                                FontFamily = "Secondary_Italic",
                                Src = $"url('res/fonts/Secondary_Italic.ttf')"
                            }
                        },
                        Color = CommonColor.TextColorDefault,
                        AccentColor = CommonColor.PrimaryAccent
                    }.SetFontSize(context.Instance, Resource.Dimension.defaultTextSize);
                }

                return TaskEx.Completed;
            }

            public Task Shutdown(IServiceLocator serviceLocator, CancellationToken cancellation = new CancellationToken())
            {
                return TaskEx.Completed;
            }
        }

        /// <summary>
        /// Built once when the class is first used, pairing this Android setup with the definition
        /// from the common UI setup.
        /// </summary>
        public static IAppSetup Setup { get; } = new AppSetup(UI.Common.Application.Setup.Definition);
    }
}
