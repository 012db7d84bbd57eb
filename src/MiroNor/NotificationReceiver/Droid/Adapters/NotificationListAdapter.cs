/*
 * Splits the notifications into an active list and a completed list and lays them out as one
 * RecyclerView sequence: active ones at positions 0 to active count minus 1, then a header at the
 * position equal to the active count, shown only when completed ones exist, then the completed
 * ones. ItemCount, GetItemViewType and GetNotification share this position mapping and must change
 * together. Clicks are routed to ItemClick, CompletedItemClick or DeleteButtonClick.
 */
namespace MiroNor.NotificationReceiver.Droid.Adapters;

using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.NotificationReceiver.Portable.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The list of received notifications: the active ones, then a header with a button that clears the completed ones,
/// then the completed ones with their reply.
/// </summary>
public sealed class NotificationListAdapter : RecyclerView.Adapter
{
    const int ItemViewType = 0;
    const int HeaderViewType = 1;

    /// <summary>
    /// Replaced as a whole by Split; never null.
    /// </summary>
    List<INotification> _active = new List<INotification>();
    List<INotification> _completed = new List<INotification>();

    public NotificationListAdapter(List<INotification> notifications)
    {
        Split(notifications);
    }

    public event Action<INotification> ItemClick;
    public event Action<INotification> CompletedItemClick;
    public event Action DeleteButtonClick;

    /// <summary>
    /// For example, 2 active and 3 completed give 2 + 3 + 1 header = 6; with no completed ones
    /// there is no header, so the count is 2.
    /// </summary>
    public override int ItemCount => _active.Count + (_completed.Count > 0 ? _completed.Count + 1 : 0);

    /// <summary>
    /// Rebuilds both lists and redraws everything, because no per-item difference is computed.
    /// </summary>
    public void Set(List<INotification> notifications)
    {
        Split(notifications);
        NotifyDataSetChanged();
    }

    /// <summary>
    /// With 2 active, position 2 is the header; when nothing is completed that position lies past
    /// ItemCount and is never asked for.
    /// </summary>
    public override int GetItemViewType(int position) => position == _active.Count ? HeaderViewType : ItemViewType;

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var inflater = LayoutInflater.From(parent.Context);

        if (viewType == HeaderViewType)
        {
            var header = new HeaderViewHolder(inflater.Inflate(Resource.Layout.notification_list_header, parent, false));
            // The handler is attached once, when the holder is created, so recycling and rebinding
            // don't stack handlers.
            header.Delete.Click += (sender, args) => DeleteButtonClick?.Invoke();
            return header;
        }

        var holder = new NotificationViewHolder(inflater.Inflate(Resource.Layout.notification_list_item, parent, false));
        // The position is read when the click happens, because a recycled holder shows other
        // positions over time; OnItemClick drops values that are out of range, such as a negative
        // one.
        holder.ItemView.Click += (sender, args) => OnItemClick(holder.AdapterPosition);
        return holder;
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        if (holder is HeaderViewHolder header)
        {
            header.Title.Text = Strings.Header_CompletedNotifications;
            header.Delete.Text = Strings.Caption_Clear;
            return;
        }

        var notificationHolder = (NotificationViewHolder)holder;
        var notification = GetNotification(position);

        // Falls back to the message when the subject is null, empty or whitespace.
        notificationHolder.Subject.Text = string.IsNullOrWhiteSpace(notification.Subject) ? notification.Message : notification.Subject;
        notificationHolder.Details.Text = notification.IsCompleted
            ? string.Format(Strings.Caption_NotificationRepliedAtTemplate, notification.RepliedWith, ToLocalText(notification.RepliedAt ?? notification.ReceivedAt))
            : $"{Strings.Caption_Received}: {ToLocalText(notification.ReceivedAt)}";
    }

    void Split(List<INotification> notifications)
    {
        // A null list is treated as empty.
        var all = notifications ?? new List<INotification>();
        _active = all.Where(n => !n.IsCompleted).ToList();
        _completed = all.Where(n => n.IsCompleted).ToList();
    }

    /// <summary>
    /// Completed indexes skip the header row: with 2 active, position 3 maps to completed[0] (3 - 2
    /// - 1).
    /// </summary>
    INotification GetNotification(int position) => position < _active.Count ? _active[position] : _completed[position - _active.Count - 1];

    void OnItemClick(int position)
    {
        // Ignores the header row and any stale position, for example one left after Set shrank the
        // lists.
        if (position < 0 || position >= ItemCount || position == _active.Count)
        {
            return;
        }

        var notification = GetNotification(position);
        (notification.IsCompleted ? CompletedItemClick : ItemClick)?.Invoke(notification);
    }

    /// <summary>
    /// The "/" and ":" in the pattern are replaced by the current culture's date and time
    /// separators.
    /// </summary>
    static string ToLocalText(DateTime dateTime) => dateTime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss");

    sealed class NotificationViewHolder : RecyclerView.ViewHolder
    {
        public NotificationViewHolder(View itemView) : base(itemView)
        {
            Subject = itemView.FindViewById<TextView>(Resource.Id.notification_subject);
            Details = itemView.FindViewById<TextView>(Resource.Id.notification_details);
        }

        public TextView Subject { get; }

        public TextView Details { get; }
    }

    sealed class HeaderViewHolder : RecyclerView.ViewHolder
    {
        public HeaderViewHolder(View itemView) : base(itemView)
        {
            Title = itemView.FindViewById<TextView>(Resource.Id.notification_header_title);
            Delete = itemView.FindViewById<Button>(Resource.Id.notification_header_delete);
        }

        public TextView Title { get; }

        public Button Delete { get; }
    }
}
