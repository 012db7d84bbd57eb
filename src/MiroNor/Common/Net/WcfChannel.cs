/*
 * Checks and tears down WCF communication objects by their state. Destroy closes asynchronously
 * and falls back to Abort whenever closing fails or the object is already faulted.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net
{
  public static class WcfChannel
  {
    public static bool IsValid([CanBeNull] ICommunicationObject channel)
    {
      if (channel == null)
        return false;

      // Opening counts as usable along with Opened; Created, Closing, Closed and Faulted do not.
      return channel.State == CommunicationState.Opened ||
             channel.State == CommunicationState.Opening;
    }

    public static void Destroy([CanBeNull] ICommunicationObject channel)
    {
      if (channel == null)
        return;

      if (channel.State == CommunicationState.Closing ||
          channel.State == CommunicationState.Closed)
      {
        return;
      }

      // A faulted object is aborted rather than closed, since closing a faulted WCF object throws.
      if (channel.State == CommunicationState.Faulted)
      {
        channel.Abort();
        return;
      }

      try
      {
        // Destroy returns without waiting; the callback finishes the close, and a failure in
        // EndClose or in BeginClose itself ends in Abort.
        channel.BeginClose(result =>
        {
          try
          {
            channel.EndClose(result);
          }
          catch
          {
            channel.Abort();
          }
        }, null);
      }
      catch
      {
        channel.Abort();
      }
    }
  }
}
