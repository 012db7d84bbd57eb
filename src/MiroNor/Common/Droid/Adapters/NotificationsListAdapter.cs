using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Content.Res;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using MiroNor.Common.Droid.Extensions;
using MiroNor.Common.Notification;

namespace MiroNor.Common.Droid.Adapters
{
    /// <inheritdoc cref="RecyclerView.Adapter" />
    /// <summary>
    /// Represents an <see cref="RecyclerView"/> adapter for <see cref="IResolvableNotification"/>.
    /// </summary>
    public sealed class NotificationsListAdapter : RecyclerView.Adapter
	{
		/// <summary>
		/// The list is held, not copied, so later changes show once the adapter is notified.
		/// </summary>
		private readonly IList<IResolvableNotification> _notifications;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationsListAdapter"/> class.
        /// </summary>
        /// <param name="notifications">The collection of notifications to show.</param>
		public NotificationsListAdapter(IList<IResolvableNotification> notifications)
		{
			_notifications = notifications;
		}

		/// <summary>
		/// An event fired when a notification has been clicked.
		/// </summary>
		public event Action<IResolvableNotification, View> NotificationClick;

		#region RecyclerView.Adapter implementation

        /// <inheritdoc cref="RecyclerView.Adapter.ItemCount" />
        /// <summary>
        /// Gets the number of items in the current instance of <see cref="NotificationsListAdapter"/>.
        /// </summary>
		public override int ItemCount => _notifications.Count;

		/// <inheritdoc />
		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders of other types are left unbound.
            if (!(holder is NotificationsViewHolder notificationHolder))
            {
                return;
            }
            
            var notification = _notifications[position];

            SetNotificationBackground(notification.Severity, notificationHolder.ItemView);
            notificationHolder.NotificationTitle.Text = notification.Title;
			notificationHolder.NotificationDescription.Text = notification.Description;
		}

		/// <inheritdoc />
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.NotificationsListItem, parent, false);
			// The holder reports a position, not a notification, so the item is looked up in the
			// current list at click time.
			return new NotificationsViewHolder(view, OnNotificationClick);
		}
        #endregion

        /// <summary>
        /// The on-notification-click listener.
        /// </summary>
        /// <param name="position">The position of the <paramref name="view"/> within the adapter collection.</param>
        /// <param name="view">The <see cref="View"/> clicked.</param>
		private void OnNotificationClick(int position, View view)
		{
			// With no subscriber, clicks are ignored.
			if (NotificationClick == null)
			{
				return;
			}

			var notification = _notifications[position];
			NotificationClick.Invoke(notification, view);
		}

        /// <summary>
        /// Sets the <paramref name="itemView"/> background and title color depending on <see cref="Severity"/>.
        /// </summary>
        /// <param name="notificationSeverity">The notification severity.</param>
        /// <param name="itemView">The <see cref="View"/>.</param>
        private void SetNotificationBackground(Severity notificationSeverity, View itemView)
        {
            int backgroundColor;
            int borderColor;

            // Unknown severities get the default colours.
            switch (notificationSeverity)
            {
                case Severity.Critical:
                    backgroundColor = Resource.Color.systemNotificationSeverityCritical;
                    borderColor = Resource.Color.systemNotificationBorderSeverityCritical;
                    break;
                case Severity.High:
                    backgroundColor = Resource.Color.systemNotificationSeverityHigh;
                    borderColor = Resource.Color.systemNotificationBorderSeverityHigh;
                    break;
                case Severity.Normal:
                    backgroundColor = Resource.Color.systemNotificationSeverityNormal;
                    borderColor = Resource.Color.systemNotificationBorderSeverityNormal;
                    break;
                default:
                    backgroundColor = Resource.Color.systemNotificationSeverityDefault;
                    borderColor = Resource.Color.systemNotificationBorderSeverityDefault;
                    break;
            }

            var context = itemView.Context;
            var backgroundColorResult = context.GetColorOf(backgroundColor);
            var borderColorResult = context.GetColorOf(borderColor);
            // The item background must be a GradientDrawable, or this cast throws; the stroke
            // width of 2 is in pixels.
            var drawable = (GradientDrawable)itemView.Background;

            drawable.SetStroke(2, borderColorResult);
            drawable.SetColor((int)backgroundColorResult);
        }
    }

    /// <inheritdoc cref="RecyclerView.ViewHolder" />
    /// <summary>
    /// Represents an <see cref="RecyclerView"/> view holder for <see cref="IResolvableNotification"/>.
    /// </summary>
	sealed class NotificationsViewHolder : RecyclerView.ViewHolder
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationsViewHolder" /> class.
        /// </summary>
        /// <param name="itemView">The Android's <see cref="View"/> to wrap.</param>
        /// <param name="listener">The on-click listener.</param>
		public NotificationsViewHolder(View itemView, Action<int, View> listener) : base(itemView)
		{
			if (itemView == null)
			{
				throw new ArgumentNullException(nameof(itemView));
			}

			// Both are required up front; a null listener would otherwise fail only on the first
			// click.
			if (listener == null)
			{
				throw new ArgumentNullException(nameof(listener));
			}

            NotificationTitle = itemView.FindViewById<TextView>(Resource.Id.NotificationTitle);
            NotificationDescription = itemView.FindViewById<TextView>(Resource.Id.NotificationDescription);
			NotificationResolveIcon = itemView.FindViewById<ImageButton>(Resource.Id.NotificationResolveIcon);

			// RoundedButton must be a GradientDrawable, or this cast throws.
			var drawable = (GradientDrawable)AppCompatResources.GetDrawable(itemView.Context, Resource.Drawable.RoundedButton);
			var color = new Color(ContextCompat.GetColor(itemView.Context, Resource.Color.refreshIconBackgroundColor));
			drawable.SetColor(color);
			NotificationResolveIcon.Background = drawable;

			NotificationResolveIcon.Click += (sender, e) =>
			{
				var position = AdapterPosition;
				// NoPosition while the item is being removed or not yet laid out; such clicks are
				// dropped.
				if (position != RecyclerView.NoPosition)
				{
					// Passes the whole item view, not the resolve button.
					listener(position, ItemView);
				}
			};
		}

        /// <summary>
        /// Gets the notification title.
        /// </summary>
        public TextView NotificationTitle { get; }

        /// <summary>
        /// Gets the notification description.
        /// </summary>
        public TextView NotificationDescription { get; }

        /// <summary>
        /// Gets the notification refresh icon.
        /// </summary>
        public ImageButton NotificationResolveIcon { get; }
    }
}
