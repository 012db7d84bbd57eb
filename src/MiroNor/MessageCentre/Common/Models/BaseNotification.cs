/*
 * Holds plain notification content: a Guid and an int identifier, priority, timespan, subject,
 * body, buttons and confirmation.
 */
using System;
using System.Collections.Generic;

namespace MiroNor.MessageCentre.Common.Models
{
    public class BaseNotification
    {
        public Guid Guid { get; set; }

        public int Id { get; set; }

        public int Priority { get; set; }

		public int TimeSpan { get; set; }

		public string Subject { get; set; }

        public string Body { get; set; }

		/// <summary>
		/// A list here, unlike the single Buttons string in Notification.
		/// </summary>
		public List<string> Buttons { get; set; }

        public string ConfirmedWith { get; set; }
    }
}
