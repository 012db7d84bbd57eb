/*
 * Turns button presses, releases and discrete actions into matches against a shared
 * IFilterableButtonPatterns. Each public entry point queues its work on one DelegateQueue.
 * Releases and actions then run the private OnAction, which feeds the pattern set and asks it for
 * a result. OnDown records which button went down and when, so that a matching OnUp can pass on
 * the hold duration. An undecided result arms a timer for LongPressInterval; when it expires, the
 * patterns are reset and PatternMatched is raised if a candidate was found.
 */
using System;

using MiroNor.Common.Extensions;
using MiroNor.Common.Timing;
using MiroNor.Common.Utils;

namespace MiroNor.Common.Device
{
  public class ButtonActionHandler : IButtonActionHandler
  {
    private readonly IFilterableButtonPatterns _buttonPatterns;
    private readonly IClock _clock;
    private readonly DelegateQueue _delegateQueue = new DelegateQueue();
    private readonly Action<string> _logAction;
    private DateTime? _buttonPressed;
    private ButtonType? _lastButton;
    private ITimer _timer;

    public ButtonActionHandler(IFilterableButtonPatterns buttonPatterns, IClock clock, Action<string> logAction)
    {
      _buttonPatterns = buttonPatterns;
      _clock = clock;
      _logAction = logAction;
    }

    public event Action<IButtonPattern> PatternMatched;

    public void OnUp(ButtonType button)
    {
      Log($"Invoked `{nameof(OnUp)}({button})`.");

      _delegateQueue
        .DoAsync(() =>
        {
          if (_lastButton != null && _lastButton == button && _buttonPressed != null)
          {
            // The hold time is release minus press; for example, down at 12.000 s and up at 12.350
            // s gives 350 ms.
            OnAction(() => _buttonPatterns.Apply(button, _clock.UtcNow - (DateTime)_buttonPressed));
            return;
          }

          // A release for another button, or one without a recorded press, only resets the
          // patterns.
          OnAction((Action)null);
        })
        .Touch();
    }

    public void OnDown(ButtonType button)
    {
      Log($"Invoked `{nameof(OnDown)}({button})`.");

      _delegateQueue
        .DoAsync(() =>
        {
          _timer?.Dispose();
          _buttonPressed = _clock.UtcNow;
          _lastButton = button;
        })
        .Touch();
    }

    public void OnAction(IButtonAction action)
    {
      _delegateQueue
        .DoAsync(() =>
        {
          OnAction(() => _buttonPatterns.Apply(action));
        })
        .Touch();
    }

    private void OnAction(Action action)
    {
      Log($"Invoked `private {nameof(OnAction)}({action})`.");

      _timer?.Dispose();
      if (action != null)
      {
        action();
        // A false result means still undecided. Anything else ends the attempt with a reset, and
        // the event is raised only when the result is true.
        var matched = _buttonPatterns.TryGet(out var matchedPattern);
        if (matched == false)
        {
          _timer = _clock.CreateTimer(() =>
          {
            _buttonPatterns.NeedReset();
            if (matchedPattern != null)
            {
              PatternMatched?.Invoke(matchedPattern);
            }
          });
          _timer.Change(_buttonPatterns.LongPressInterval);
        }
        else
        {
          _buttonPatterns.NeedReset();
          if (matched == true)
          {
            PatternMatched?.Invoke(matchedPattern);
          }
        }
      }
      else
      {
        _buttonPatterns.NeedReset();
      }

      _buttonPressed = null;
      _lastButton = null;
    }

    private void Log(string logMessage)
    {
      _logAction?.Invoke($"[{nameof(ButtonActionHandler)}] {logMessage}");
    }
  }
}
