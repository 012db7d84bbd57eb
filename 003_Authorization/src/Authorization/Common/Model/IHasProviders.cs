using System.Collections.Generic;
using Guards;

namespace MiroNor.Authorization.Common.Model {
    public interface IHasProviders {
        IEnumerable<IProviderDetails> Providers { get; }
    }
}
