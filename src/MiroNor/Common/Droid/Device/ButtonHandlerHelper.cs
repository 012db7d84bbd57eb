/*
 * Keeps hardware-button broadcast receivers registered on a Context. Register creates one receiver
 * per button and event, each listening on every action string devices send for it, and records the
 * receiver in a static set. Unregister detaches each recorded receiver and empties the set.
 * Because the set is static, a second Register replaces the first set of receivers rather than
 * adding to it.
 */
using System;
using System.Collections.Generic;
using Android.Content;

namespace MiroNor.Common.Droid.Device
{
    public static class ButtonHandlerHelper
    {
        /// <summary>
        /// Every receiver registered so far, kept so Unregister can find them again.
        /// </summary>
        private static readonly HashSet<ButtonHandler.ButtonBroadcastReceiver> RegisteredReceivers = new HashSet<ButtonHandler.ButtonBroadcastReceiver>();

        public static void Register(Context context)
        {
            // Detaching the earlier receivers first keeps repeated Register calls from leaving
            // duplicate receivers attached.
            if (RegisteredReceivers.Count > 0)
                Unregister(context);

            RegisterReceiver(context, new ButtonHandler.PTT.Down(),          "android.intent.action.PTT.down", "com.android.ptt.down", "com.sonim.intent.action.PTT_KEY_DOWN");
            RegisterReceiver(context, new ButtonHandler.PTT.Up(),            "android.intent.action.PTT.up", "com.android.ptt.up", "com.sonim.intent.action.PTT_KEY_UP");
            RegisterReceiver(context, new ButtonHandler.SOS.Down(),          "android.intent.action.sos.down", "com.sonim.intent.action.SOS_KEY_DOWN");
            RegisterReceiver(context, new ButtonHandler.SOS.Pressed(),       "com.ruggear.intent.action.SOS");
            RegisterReceiver(context, new ButtonHandler.SOS.Up(),            "android.intent.action.sos.up", "com.sonim.intent.action.SOS_KEY_UP");
            RegisterReceiver(context, new ButtonHandler.Yellow.Down(),       "com.sonim.intent.action.YELLOW_KEY_DOWN");
            RegisterReceiver(context, new ButtonHandler.Yellow.Up(),         "com.sonim.intent.action.YELLOW_KEY_UP");
            RegisterReceiver(context, new ButtonHandler.Green.Down(),        "com.sonim.intent.action.GREEN_KEY_DOWN");
            RegisterReceiver(context, new ButtonHandler.Green.Up(),          "com.sonim.intent.action.GREEN_KEY_UP");
            RegisterReceiver(context, new ButtonHandler.HeadsetHook.Down(),  "com.mironor.dorleza.personal.intent.action.HEADSETHOOK_KEY_DOWN");
            RegisterReceiver(context, new ButtonHandler.HeadsetHook.Up(),    "com.mironor.dorleza.personal.intent.action.HEADSETHOOK_KEY_UP");
        }

        public static void Unregister(Context context)
        {
            foreach (var receiver in RegisteredReceivers)
            {
                try
                {
                    // A failure for one receiver, such as it no longer being registered on this
                    // context, is ignored so the remaining receivers are still detached.
                    context.UnregisterReceiver(receiver);
                }
                catch (Exception)
                {
                    //ignore
                }
            }

            RegisteredReceivers.Clear();
        }

        private static void RegisterReceiver(Context context, ButtonHandler.ButtonBroadcastReceiver receiver, params string[] intents)
        {
            // One filter matches all given actions, so a single receiver handles every alias for
            // the same button event.
            var intent = new IntentFilter();
            foreach (var action in intents)
            {
                intent.AddAction(action);
            }

            context.RegisterReceiver(receiver, intent);
            RegisteredReceivers.Add(receiver);
        }
    }
}
