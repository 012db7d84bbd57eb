/*
 * Turns hardware button broadcasts into calls on a shared button action handler. The base receiver
 * fetches the handler when it is constructed, and on each broadcast it invokes its action with its
 * button type. The Down and Up bases map that action to OnDown or OnUp. Each per-button static
 * class supplies sealed receivers that fix the button type, and SOS also has Pressed, which
 * reports a full press.
 */
using Android.Content;
using Android.Runtime;

using MiroNor.Common.Device;

namespace MiroNor.Common.Droid.Device
{
  public static class ButtonHandler
  {
    /// <summary>
    /// The handler is fetched from the service locator once per receiver instance, in the
    /// constructor.
    /// </summary>
    public abstract class ButtonBroadcastReceiver : BroadcastReceiver
    {
      protected abstract ButtonType ButtonType { get; }

      protected IButtonActionHandler ButtonActionHandler { get; }
      protected abstract System.Action<ButtonType> OnReceiveButtonAction { get; }

      protected ButtonBroadcastReceiver()
      {
        ButtonActionHandler = ServiceLocator.Instance.GetService<IButtonActionHandler>().Instance;
      }

      /// <summary>
      /// The context and the intent extras are not read; the receiver's class alone decides which
      /// button and which edge is reported.
      /// </summary>
      public override void OnReceive(Context context, Intent intent)
      {
        // If a subclass returns a null action, the broadcast is ignored.
        OnReceiveButtonAction?.Invoke(ButtonType);
      }
    }

    public abstract class OnDownButtonBroadcastReceiver : ButtonBroadcastReceiver
    {
      protected override System.Action<ButtonType> OnReceiveButtonAction => button => ButtonActionHandler.OnDown(button);
    }

    public abstract class OnUpButtonBroadcastReceiver : ButtonBroadcastReceiver
    {
      protected override System.Action<ButtonType> OnReceiveButtonAction => button => ButtonActionHandler.OnUp(button);
    }

    /// <summary>
    /// Register gives this container class a fixed Java-visible name instead of a generated one.
    /// </summary>
    [Register("mironor.common.droid.device.buttonhandler.SOS")]
    public static class SOS
    {
      private static ButtonType _buttonType = ButtonType.SOS;

      public sealed class Down : OnDownButtonBroadcastReceiver
      {
        protected override ButtonType ButtonType => _buttonType;
      }

      public sealed class Up : OnUpButtonBroadcastReceiver
      {
        protected override ButtonType ButtonType => _buttonType;
      }

      /// <summary>
      /// A single broadcast counts as a whole press: OnDown and then OnUp are called in that order,
      /// synchronously.
      /// </summary>
      public sealed class Pressed : ButtonBroadcastReceiver
      {
        protected override ButtonType ButtonType => _buttonType;

        protected override System.Action<ButtonType> OnReceiveButtonAction => button =>
        {
          ButtonActionHandler.OnDown(button);
          ButtonActionHandler.OnUp(button);
        };
      }
    }

    [Register("mironor.common.droid.device.buttonhandler.PTT")]
    public static class PTT
    {
      private static ButtonType _buttonType = ButtonType.PTT;

      public sealed class Down : OnDownButtonBroadcastReceiver
      {
        protected override ButtonType ButtonType => _buttonType;
      }

      public sealed class Up : OnUpButtonBroadcastReceiver
      {
        protected override ButtonType ButtonType => _buttonType;
      }
    }

    [Register("mironor.common.droid.device.buttonhandler.Red")]
    public static class Red
    {
        private static ButtonType _buttonType = ButtonType.Red;

        public sealed class Down : OnDownButtonBroadcastReceiver
        {
            protected override ButtonType ButtonType => _buttonType;
        }

        public sealed class Up : OnUpButtonBroadcastReceiver
        {
            protected override ButtonType ButtonType => _buttonType;
        }
    }

    [Register("mironor.common.droid.device.buttonhandler.Yellow")]
    public static class Yellow
    {
        private static ButtonType _buttonType = ButtonType.Yellow;

        public sealed class Down : OnDownButtonBroadcastReceiver
        {
            protected override ButtonType ButtonType => _buttonType;
        }

        public sealed class Up : OnUpButtonBroadcastReceiver
        {
            protected override ButtonType ButtonType => _buttonType;
        }
    }

    [Register("mironor.common.droid.device.buttonhandler.Green")]
    public static class Green
    {
        private static ButtonType _buttonType = ButtonType.Green;

        public sealed class Down : OnDownButtonBroadcastReceiver
        {
            protected override ButtonType ButtonType => _buttonType;
        }

        public sealed class Up : OnUpButtonBroadcastReceiver
        {
            protected override ButtonType ButtonType => _buttonType;
        }
    }

    [Register("mironor.common.droid.device.buttonhandler.HeadsetHook")]
    public static class HeadsetHook
    {
      private static readonly ButtonType _buttonType = ButtonType.HeadsetHook;

      public sealed class Down : OnDownButtonBroadcastReceiver
      {
        protected override ButtonType ButtonType => _buttonType;
      }

      public sealed class Up : OnUpButtonBroadcastReceiver
      {
        protected override ButtonType ButtonType => _buttonType;
      }
    }
  }
}
