/*
 * Declares a permission identified by an Id and a display Name.
 */
namespace MiroNor.Common.Application.Permissions
{
    public interface IPermission
    {
        string Id { get; }
        string Name { get; }
    }
}
