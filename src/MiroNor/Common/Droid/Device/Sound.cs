/*
 * Wraps an Android URI as an ISound. Obsolete-API warnings are silenced for the whole file.
 */
#pragma warning disable 618

using Android.Media;
using Android.Net;
using MiroNor.Common.Application.Resources;

namespace MiroNor.Common.Droid.Device
{
  public sealed class Sound : ISound
  {
    #region Properties
    public Uri Uri { get; }
    #endregion

    #region Constructors
    private Sound(Uri uri) => Uri = uri;
    #endregion

    #region Methods
    /// <summary>
    /// The only way to create an instance, since the constructor is private.
    /// </summary>
    public static ISound Create(Uri uri) => new Sound(uri);
    #endregion
  }
}
