namespace MiroNor.Common.Net.Http.Client
{
    using System;
    using System.Net.Http;
    using Annotations;

    public sealed partial class WebApiClient
    {
        private string _address;

        /// <summary>
        /// A client that sends through <paramref name="handler" /> (e.g. an in-process dispatcher) instead of the network.
        /// </summary>
        public WebApiClient([NotNull] HttpMessageHandler handler)
            : this(handler, new RuntimeContext())
        {}

        /// <summary>
        /// One runtime context serves all four roles.
        /// </summary>
        private WebApiClient(HttpMessageHandler handler, IRuntimeContext runtimeContext)
            : base(handler, runtimeContext)
        {
            _operationDescriptorFactory = runtimeContext;
            _requestBuilderFactory = runtimeContext;
            _messageFormatter = runtimeContext;
            _typeConverter = runtimeContext;
        }

        /// <summary>
        /// Gets a client that invokes the operations under <paramref name="address" />, sharing this client's
        /// connection and processors.
        /// </summary>
        [NotNull]
        public WebApiClient WithAddress([NotNull] string address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));

            // The new client carries the address, and this instance keeps its own address
            // unchanged.
            return new WebApiClient(this) { _address = address };
        }

        private string GetAddress()
        {
            // Every operation needs an address. A client built from a bare handler has none until
            // WithAddress is called.
            return _address ?? throw new InvalidOperationException("The client has no address: use WithAddress first.");
        }
    }
}
