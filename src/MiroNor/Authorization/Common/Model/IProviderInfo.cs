/*
 * Stored provider summary with a name, a type string and an integer Order value.
 */
using MiroNor.Common;
using MiroNor.Common.Persistance;

namespace MiroNor.Authorization.Common.Model {
    public interface IProviderInfo : IEntity {
        string Name { get; }

        string Type { get; }

        int Order { get; }
    }
}
