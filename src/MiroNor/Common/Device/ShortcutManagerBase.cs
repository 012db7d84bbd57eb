/*
 * Base for platform shortcut managers that gathers every provider's shortcuts once at
 * construction. It publishes the active ones when the app starts and withdraws them when it stops.
 * While published, it listens to each shortcut's Updated event and republishes the whole sorted
 * list on any change. Subclasses implement only InternalPublish and InternalSuppress.
 */
using MiroNor.Common.Application;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Log;
using System;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Utils;

namespace MiroNor.Common.Device
{
	public abstract class ShortcutManagerBase : IShortcutManager, MiroNor.Common.Dependencies.IInstantiateAtStartup
	{
		protected readonly ILogging                Logging = null;
		/// <summary>
		/// Publish, Suppress and update handling all do their work in delegates passed to this
		/// queue, the only place _updateMonitoringEnabled is read or written.
		/// </summary>
		private readonly DelegateQueue                 _syncContext = new DelegateQueue();
		private readonly System.Collections.Generic.Dictionary<string, IShortcut> _shortcuts;
		private          bool                          _updateMonitoringEnabled;

		protected ShortcutManagerBase(System.Collections.Generic.IEnumerable<IHasShortcuts> shortcutsProviders, IAppLifetime appLifetime, ILogging logging)
		{
			Logging   = logging;
			// Keys compare case-insensitively, so two providers offering "Call" and "call" make
			// ToDictionary throw and the manager fails to construct.
			_shortcuts = shortcutsProviders.SelectMany(s => s.GetShortcuts()).ToDictionary(shortcut => shortcut.Key, shortcut => shortcut, StringComparer.InvariantCultureIgnoreCase);
			appLifetime.Started += () => Publish();
			appLifetime.Stopped += () => Suppress();
			Logging.Diagnostic("Shortcut Manager has been initialized with next shortcuts:" + string.Join(", ", _shortcuts.Keys));
		}

		public void Handle(string shortcutKey)
		{
			Logging.Diagnostic("Start handling flow for shortcut with key `" + shortcutKey + "`.");
			// A null key throws ArgumentNullException from the lookup instead of being logged as
			// unknown.
			if (!_shortcuts.TryGetValue(shortcutKey, out var shortcut))
			{
				Logging.Diagnostic("The shortcut key `" + shortcutKey + "` is unknown.");

				return;
			}

			if (!shortcut.Active)
			{
				Logging.Diagnostic("The shortcut with key `" + shortcutKey + "` is not active.");

				return;
			}

			shortcut.Perform();
			Logging.Diagnostic("The shortcut with key `" + shortcutKey + "` has been performed.");
		}

		public Task Publish()
		{
			Logging.Event("The ShortcutManagerBase.Publish method called.");

			return _syncContext.DoAsync(() => 
			{
				// The flag stops handlers being attached twice, so repeated Publish calls
				// republish without doubling update notifications.
				if (!_updateMonitoringEnabled)
				{
					Logging.Diagnostic("Enable shortcuts updates monitoring.");
					foreach (var shortcut in _shortcuts.Values)
					{
						shortcut.Updated += ShortcutUpdated;
					}
					_updateMonitoringEnabled = true;
					Logging.Diagnostic("Monitoring shortcuts updates has been enabled.");
				}
				else
				{
					Logging.Diagnostic("Monitoring shortcuts updates already enabled.");
				}
				InternalPublish();
			});
		}

		public Task Suppress()
		{
			return _syncContext.DoAsync(() =>
			{
				if (_updateMonitoringEnabled)
				{
					Logging.Diagnostic("Disable shortcuts updates monitoring.");
					foreach (var shortcut in _shortcuts.Values)
					{
						shortcut.Updated -= ShortcutUpdated;
					}
					_updateMonitoringEnabled = false;
					Logging.Diagnostic("Monitoring shortcuts updates has been disabled.");
				}
				else
				{
					Logging.Diagnostic("Monitoring shortcuts updates already disabled.");
				}
				InternalSuppress();
			});
		}

		private void InternalPublish()
		{
			Logging.Event("The InternalPublish method called.");

			// Only active shortcuts are passed on, ordered by Order then Key; "b" and "a" at order
			// 1 with "c" at order 0 publish as c, a, b.
			var items = _shortcuts.Values.Where(s => s.Active).OrderBy(s => s.Order).ThenBy(s => s.Key).ToList();
			Logging.Diagnostic("Shortcut Manage is going to publish next short: " + string.Join(", ", items.Select(s => s.Key)));
			InternalPublish(items);
		}

		private void ShortcutUpdated(IShortcut shortcut)
		{
			Logging.Diagnostic("Received update from shortcut `" + shortcut.Key + "`");
			// Any single change republishes the full active list, so a shortcut that turns
			// inactive drops out of what the subclass receives.
			_syncContext.DoAsync(() =>
			{
				Logging.Diagnostic("Apply received update from shortcut `" + shortcut.Key + "`");
				InternalPublish();
			});
		}

		protected abstract void InternalPublish(System.Collections.Generic.IEnumerable<IShortcut> shortcuts);

		protected abstract void InternalSuppress();
	}
}
