/*
 * Whether message bodies are bare, wrapped, or wrapped on one side.
 */
using System.ServiceModel.Channels;

namespace System.ServiceModel.Web
{
  public enum WebMessageBodyStyle
  {
    Bare = 0,
    Wrapped = 1,
    WrappedRequest = 2,
    WrappedResponse = 3,
  }
}
