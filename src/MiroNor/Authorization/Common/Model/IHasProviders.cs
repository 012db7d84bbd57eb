/*
 * Implemented by types that expose a sequence of provider details.
 */
using System.Collections.Generic;

namespace MiroNor.Authorization.Common.Model {
    public interface IHasProviders {
        IEnumerable<IProviderDetails> Providers { get; }
    }
}
