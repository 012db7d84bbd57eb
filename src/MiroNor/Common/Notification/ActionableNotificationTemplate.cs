/*
 * Immutable description of an actionable notification: a key, body placeholder, summary format,
 * optional sound and options, a fixed set of actions, and a callback that receives responses
 * passed to HandleResponse.
 */
using System;
using System.Collections.Generic;

namespace MiroNor.Common.Notification
{
    public sealed class ActionableNotificationTemplate : IActionableNotificationTemplate
    {
        public ActionableNotificationTemplate(string key, string bodyPlaceHolder, string summaryFormat,
            INotificationAction[] actions, Action<INotification, string> responseHandler,
            INotificationSound sound = null, NotificationOptions? options = null)
        {
            Key = key;
            BodyPlaceholder = bodyPlaceHolder;
            SummaryFormat = summaryFormat;
            Sound = sound;
            // Omitting options yields default(NotificationOptions) rather than a null.
            Options = options.GetValueOrDefault();

            _actions = actions;
            _responseHandler = responseHandler;
        }

        private readonly INotificationAction[] _actions;
        private readonly Action<INotification, string> _responseHandler;

        public string Key { get; }
        public string BodyPlaceholder { get; }
        public string SummaryFormat { get; }
        public INotificationSound Sound { get; }
        public NotificationOptions Options { get; }
        /// <summary>
        /// Returns the array passed to the constructor itself, not a copy, so changes made to that
        /// array through another reference show through here.
        /// </summary>
        public IEnumerable<INotificationAction> Actions => _actions;

        public void HandleResponse(INotification notification, string response)
        {
            // With no handler supplied, the response is dropped without error.
            _responseHandler?.Invoke(notification, response);
        }
    }
}
