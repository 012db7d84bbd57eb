using System.Collections.Generic;

namespace MiroNor.Common.Application.Policies
{
    /// <summary>
    /// The policies a module or platform supports (registered with the <see cref="IPolicyManager"/> at start-up).
    /// </summary>
    public interface IPolicies : IEnumerable<IPolicy>
    {
    }
}
