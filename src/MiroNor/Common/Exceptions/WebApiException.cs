/*
 * Exception for a failed web API call that keeps the HTTP status code. Both constructors set
 * StatusCode, and one also wraps an inner exception.
 */
using System;
using System.Net;

namespace MiroNor.Common.Exceptions
{
  public class WebApiException : Exception
  {
    public HttpStatusCode StatusCode { get; }

    public WebApiException(string message, HttpStatusCode statusCode) : base(message)
    {
      StatusCode = statusCode;
    }

    public WebApiException(string message, HttpStatusCode statusCode, Exception innerException) : base(message, innerException)
    {
      StatusCode = statusCode;
    }
  }
}
