namespace MiroNor.Common.Net.Http.Fault
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using MiroNor.Common.Extensions;

    /// <summary>
    ///     Represents an exception happened during a <see cref="HttpClient" /> operation.
    /// </summary>
    public class HttpException : Exception, IFaultInfo
    {
        /// <summary>
        ///     Constructs a <see cref="HttpException" /> given a message and a response message.
        /// </summary>
        /// <param name="message">The message describing the reason the exception happened.</param>
        /// <param name="responseMessage">The <see cref="HttpResponseMessage" /> the <see cref="HttpException" /> is associated to.</param>
        public HttpException(string message, HttpResponseMessage responseMessage = null)
            : base(message)
        {
            this.ResponseMessage = responseMessage;
            // Without a response message the status is InternalServerError (500), so StatusCode
            // always has a value.
            this.StatusCode = responseMessage?.StatusCode ??
                              System.Net.HttpStatusCode.InternalServerError;
        }

        /// <summary>
        ///     Constructs a <see cref="HttpException" /> given a message, an <see cref="System.Exception" /> and a status code.
        /// </summary>
        /// <param name="message">The message describing the reason the exception happened.</param>
        /// <param name="innerException">The <see cref="System.Exception" /> the <see cref="HttpException" /> is associated to.</param>
        /// <param name="statusCode">The <see cref="HttpStatusCode" /> the <see cref="HttpException" /> is associated to.</param>
        public HttpException(string message, Exception innerException, HttpStatusCode statusCode)
            : base(message, innerException)
        {
            // This overload takes the status directly and leaves ResponseMessage null.
            this.StatusCode = statusCode;
        }

        /// <summary>
        ///     Constructs a <see cref="HttpException" /> given a message, an <see cref="System.Exception" /> and a response
        ///     message.
        /// </summary>
        /// <param name="message">The message describing the reason the exception happened.</param>
        /// <param name="innerException">The <see cref="System.Exception" /> the <see cref="HttpException" /> is associated to.</param>
        /// <param name="responseMessage">The <see cref="HttpResponseMessage" /> the <see cref="HttpException" /> is associated to.</param>
        public HttpException(string message, Exception innerException, HttpResponseMessage responseMessage = null)
            : base(message, innerException)
        {
            this.ResponseMessage = responseMessage;
            this.StatusCode = responseMessage?.StatusCode ??
                              System.Net.HttpStatusCode.InternalServerError;
        }

        /// <summary>
        ///     Gets the <see cref="HttpResponseMessage" /> associated with the <see cref="HttpException" />.
        /// </summary>
        public HttpResponseMessage ResponseMessage { get; }

        /// <summary>
        ///     Gets the <see cref="HttpStatusCode" /> associated with the <see cref="HttpException" />.
        /// </summary>
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        ///     Gets the message of the
        ///     <see cref="HttpException" />
        ///     .
        /// </summary>
        /// <seealso cref="Exception.Message" />
        public string Error => Message;

        /// <summary>
        ///     Gets the human-readable description of the
        ///     <see cref="HttpException" />
        ///     .
        /// </summary>
        public string Description => this.GetDisplayMessage();

        /// <inheritdoc />
        public IEnumerable<Exception> InnerExceptions
        {
            get
            {
                // An AggregateException is unwrapped one level, so an aggregate of two exceptions
                // yields those two, not the aggregate. Aggregates nested deeper stay as they are.
                // With no inner exception the result is an empty sequence, never null.
                return
                    this.InnerException != null
                        ? this.InnerException is AggregateException ae
                            ? ae.InnerExceptions
                            : new Exception[]
                                {
                                    this.InnerException
                                }
                        : Enumerable.Empty<Exception>();
            }
        }
    }
}
