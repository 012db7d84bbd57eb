// Stand-in for Android.Content.BroadcastReceiver (Mono.Android): code that receives the intents sent by broadcast.
namespace Android.Content
{
    /// <summary>Receives intents sent by <see cref="Context.SendBroadcast"/>; called on the main thread.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}
