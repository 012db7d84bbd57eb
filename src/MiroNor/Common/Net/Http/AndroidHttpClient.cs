/*
 * Builds an HttpClient whose handler depends on the device: a device not reported as an emulator
 * and running Lollipop or later gets an AndroidClientHandler with a 10 second connect timeout and
 * a 2 minute read timeout, and any other device gets a plain HttpClientHandler. A typed reference
 * to the native handler is kept so its timeouts can be changed later.
 */
using System;
using System.Net.Http;
using Android.OS;
using MiroNor.Common.Droid.Device;
using Xamarin.Android.Net;

namespace MiroNor.Common.Net.Http
{
    public sealed class AndroidHttpClient : HttpClient
    {
        #region Constructors and Destructors

        /// <summary>
        /// Chains through the two-argument constructor, so the chosen handler is disposed together
        /// with the client.
        /// </summary>
        public AndroidHttpClient() : this(GetMessageHandler())
        {
        }

        public AndroidHttpClient(HttpMessageHandler handler) : this(handler, true)
        {
        }

        public AndroidHttpClient(HttpMessageHandler handler, bool disposeHandler) : base(handler, disposeHandler)
        {
            // Null whenever the handler is not an AndroidClientHandler, for example the
            // HttpClientHandler fallback, so callers must check it before touching native
            // timeouts.
            AndroidClientHandler = handler as AndroidClientHandler;
        }

        #endregion

        #region Properties

        internal AndroidClientHandler AndroidClientHandler { get; }

        #endregion

        #region Methods

        private static HttpMessageHandler GetMessageHandler()
        {
            if (!DeviceManager.IsEmulator && Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                return new AndroidClientHandler
                       {
                           ConnectTimeout = TimeSpan.FromSeconds(10),
                           ReadTimeout = TimeSpan.FromMinutes(2)
                       };
            }

            return new HttpClientHandler();
        }
        #endregion
    }
}
