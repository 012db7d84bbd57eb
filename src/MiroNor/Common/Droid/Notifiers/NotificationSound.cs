namespace MiroNor.Common.Droid.Notifiers {
    using MiroNor.Common.Application.Resources;
    using MiroNor.Common.Notification;

    using Android.Media;
    using Android.Net;

    /// <summary>
    ///     An immutable type that represents streamable notification sound.
    /// </summary>
    /// <threadsafety static="true" instance="true" />
    public sealed class NotificationSound : INotificationSound {
        /// <summary>
        ///     Initializes a new instance of the <see cref="NotificationSound"/> class.
        /// </summary>
        /// <param name="uri">
        ///     The <see cref="Android.Net.Uri" /> points at the notification sound media resource.
        /// </param>
        /// <param name="stream">
        ///     The <see cref="Stream" /> to use for playing the notification.
        /// </param>
        private NotificationSound(Uri uri, Stream stream) {
            // The constructor is private, so instances come only from Create, and both values are
            // fixed for the object's lifetime.
            this.Uri = uri;
            this.Stream = stream;
        }

        /// <summary>
        ///     The <see cref="Android.Net.Uri" /> points at the notification sound media resource.
        /// </summary>
        public Uri Uri { get; }

        /// <summary>
        ///     The <see cref="Stream" /> to use for playing the notification.
        /// </summary>
        public Stream Stream { get; }

        /// <summary>
        ///     Creates a new instance of the <see cref="INotificationSound" /> interface using specified parameters.
        /// </summary>
        /// <param name="uri">
        ///     The <see cref="Android.Net.Uri" /> points at the notification sound media resource.
        /// </param>
        /// <param name="stream">
        ///     The <see cref="Stream" /> to use for playing the notification.
        /// </param>
        /// <returns>
        ///     A new instance of the <see cref="INotificationSound" /> interface.
        /// </returns>
        public static INotificationSound Create(Uri uri, Stream stream = Stream.Notification) {
            // With no stream given, the sound is tagged with Stream.Notification.
            return new NotificationSound(uri, stream);
        }

        /// <summary>
        ///     Builds a sound object based on the information from one or more mixed up implementations of the <see cref="INotificationSound" /> interface.
        /// </summary>
        /// <returns>
        ///     The build sound object.
        /// </returns>
        public ISound ToSound() {
            // Only the Uri goes into the built sound; the Stream value takes no part in it.
            return MiroNor.Common.Droid.Device.Sound.Create(this.Uri);
        }
    }
}
