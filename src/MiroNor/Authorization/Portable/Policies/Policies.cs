/*
 * Exposes a sequence of policies as IPolicies and enumerates the wrapped sequence anew on each
 * request. A null argument is replaced with an empty sequence, so it enumerates as empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Application.Policies;

namespace MiroNor.Authorization.Portable.Policies
{
    class Policies : IPolicies
    {
        private readonly IEnumerable<IPolicy> _policies;

        public Policies(IEnumerable<IPolicy> policies)
        {
            _policies = policies ?? Enumerable.Empty<IPolicy>();
        }

        public IEnumerator<IPolicy> GetEnumerator()
        {
            return _policies.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
