/*
 * Immutable username and password pair.
 */
using System;
using System.Security.Authentication;

namespace MiroNor.Common.Event
{
    public sealed class Credential
    {
        private readonly string _username;
        private readonly string _password;

        public Credential(string username, string password)
        {
            // Null and empty are both rejected, each with ArgumentNullException, so every instance
            // holds non-empty values.
            if (String.IsNullOrEmpty(username))
                throw new ArgumentNullException("username");
            if (String.IsNullOrEmpty(password))
                throw new ArgumentNullException("password");

            _username = username;
            _password = password;
        }

        public string Username { get { return _username; } }
        public string Password { get { return _password; } }
    }
}
