using Guards;
using MiroNor.Common;

namespace MiroNor.Authorization.Common.Model {
    public interface IProviderInfo : IEntity {
        string Name { get; }

        string Type { get; }

        int Order { get; }
    }
}
