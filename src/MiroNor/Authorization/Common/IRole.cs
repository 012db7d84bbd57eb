/*
 * A role exposed only through its name.
 */
namespace MiroNor.Authorization.Common {
    public interface IRole {
        string Name { get; }
    }
}
