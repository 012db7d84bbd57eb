/*
 * Contracts for wrapping a fragment in a title-based guard, and for activating such guards.
 */
using AndroidX.Fragment.App;

namespace MiroNor.Common.Droid.Guard
{
  public interface ICanGuardFragment
  {
    Fragment GuardIfNeed(string title, Fragment fragment);
  }

  public interface ICanActivateGuard
  {
    void Activate();
  }
}
