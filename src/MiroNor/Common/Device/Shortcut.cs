/*
 * A shortcut pairs a key and display text with a callback that runs only while the shortcut is
 * active. Changing its active state notifies Updated listeners, and a new shortcut starts inactive
 * unless told otherwise.
 */
using MiroNor.Common.Annotations;
using System;

namespace MiroNor.Common.Device
{
	public class Shortcut : IShortcut
	{
		private readonly Action _callback;

		public Shortcut([NotNull]string key, int order, [NotNull]string title, [NotNull]Action callback, string subtitle = null, bool active = false)
		{
			_callback = callback;

			Key      = key;
			Title    = title;
			Subtitle = subtitle;
			Order    = order;
			Active   = active;
		}

		public string Key      { get; }
		public string Title    { get; }
		public string Subtitle { get; }
		public bool   Active   { get; private set; }
		public int    Order    { get; set; }

		public event Action<IShortcut> Updated;

		/// <summary>
		/// Raises Updated only on a real change; calling SetActive(true) on an already active
		/// shortcut does nothing.
		/// </summary>
		public void SetActive(bool state)
		{
			if (Active == state)
			{
				return;
			}
			Active = state;
			Updated?.Invoke(this);
		}

		public void Perform()
		{
			if (!Active)
			{
				return;
			}
			_callback?.Invoke();
		}
	}
}
