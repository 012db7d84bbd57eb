/*
 * Extends the shared policy set with two Android-only policies that are never null.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Policies;

namespace MiroNor.Common.Droid.Application.Policies
{
  public interface IPolicies : Common.Application.Policies.IPolicies
  {
    [NotNull]IPolicy DeviceAdmin { get; }
    [NotNull]IPolicy ForbidHeadset { get; }
  }
}
