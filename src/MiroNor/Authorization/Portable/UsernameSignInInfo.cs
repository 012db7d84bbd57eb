/*
 * Splits a sign-in string of the form account@domain=>host into account, domain and host, and
 * exposes them. IsValid accepts the result only when both account and domain are non-blank.
 */
using System;

namespace MiroNor.Authorization.Portable
{
    public class UsernameSignInInfo
    : ISignInInfo
    {
        public UsernameSignInInfo(string username)
        {
            var usernameInfo = GetUsernameInfo(username);

            Username = usernameInfo.Item1;
            Domain = usernameInfo.Item2;
            IpOrHostName = usernameInfo.Item3;
        }

        public string Username { get; }
        public string Domain { get; }
        public string IpOrHostName  { get; }

        public bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Domain);
        }

        public static Tuple<string, string, string> GetUsernameInfo(string username)
        {
            const string atDelimiter = "@";
            const string lookUpDelimiter = "=>";
            
            string account;
            string domain = null;
            string ipOrHostName = null;
            
            var index = username?.IndexOf(atDelimiter[0]) ?? -1;
            
            if(index == -1)
            {
                account = username;
            }
            else
            {
                account = username?.Substring(0, index);
                var additionalInfo = username?.Substring(index + 1);
                
                index = additionalInfo?.IndexOf(lookUpDelimiter, StringComparison.Ordinal) ?? -1;
                
                if(index == -1)
                {
                    domain = additionalInfo;
                }
                else
                {
                    domain = additionalInfo?.Substring(0, index);
                    ipOrHostName = additionalInfo?.Substring(index + lookUpDelimiter.Length);
                }
            }

            return Tuple.Create(account, domain, ipOrHostName);
        }
    }
}
