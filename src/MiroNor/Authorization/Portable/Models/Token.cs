/*
 * Holds a token response read by Newtonsoft.Json. Each property is mapped to its JSON key by
 * JsonProperty, and the expiry is carried both as a lifetime count and as issue and expiry
 * timestamps.
 */
using System;
using Newtonsoft.Json;

namespace MiroNor.Authorization.Portable.Models
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
    class Token
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
        [JsonProperty("expires_in")]
        public int ExpireIn { get; set; }
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
        /// <summary>
        /// Keys that start with a dot are matched literally. Newtonsoft.Json parses these two
        /// timestamp values into DateTime.
        /// </summary>
        [JsonProperty(".issued")]
        public DateTime IssuedAt { get; set; }
        [JsonProperty(".expires")]
        public DateTime ExpiresAt { get; set; }
        [JsonProperty("user_name")]
        public string Username { get; set; }
        [JsonProperty("user_ref")]
        public string UserRef { get; set; }
    }
}
