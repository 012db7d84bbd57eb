/*
 * Holds a fixed sequence of action types for one button. IsMatch checks a ButtonPatternAction's
 * action against the step at its index.
 */
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Common.Device
{
  public sealed class ButtonPattern : IButtonPattern
  {
    private readonly IReadOnlyList<ButtonActionType> _actions;

    public ButtonPattern(ButtonType button, params ButtonActionType[] actions)
    {
      // ToList copies the params array, so later changes to the caller's array can't alter the
      // pattern.
      _actions = actions.ToList();
      Button = button;
    }

    public int Length => _actions.Count;

    public ButtonType Button { get; }

    public bool IsMatch(IButtonAction action)
    {
      if (!(action is ButtonPatternAction buttonPatternAction))
      {
        return false;
      }
      
      if (buttonPatternAction.Button != Button)
      {
        return false;
      }

      if (buttonPatternAction.Index < 0 || buttonPatternAction.Index >= Length)
      {
        return false;
      }

      return _actions[buttonPatternAction.Index] == buttonPatternAction.Action;
    }
  }
}
