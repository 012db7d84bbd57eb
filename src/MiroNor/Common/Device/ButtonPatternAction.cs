/*
 * Immutable button action: the button, its position in the sequence and its action type, which
 * ButtonPattern.IsMatch compares.
 */
namespace MiroNor.Common.Device
{
  public class ButtonPatternAction : IButtonAction
  {
    public ButtonPatternAction(ButtonType button, int index, ButtonActionType action)
    {
      Button = button;
      Index = index;
      Action = action;
    }

    public ButtonType Button { get; }

    public int Index { get; }

    public ButtonActionType Action { get; }
  }
}
