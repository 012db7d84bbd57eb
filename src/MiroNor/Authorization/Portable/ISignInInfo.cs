/*
 * Describes sign-in input (username, domain and host) plus a validity check.
 */
namespace MiroNor.Authorization.Portable
{
    public interface ISignInInfo
    {
        string Username { get; }
        string Domain { get; }
        string IpOrHostName { get; }

        bool IsValid();
    }
}
