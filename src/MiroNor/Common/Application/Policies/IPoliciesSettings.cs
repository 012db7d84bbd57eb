/*
 * Declares settings that expose policies and their metadata as two strings.
 */
namespace MiroNor.Common.Application.Policies
{
    public interface IPoliciesSettings
    {
        string Policies { get; }
        string PoliciesMetadata { get; }
    }
}
