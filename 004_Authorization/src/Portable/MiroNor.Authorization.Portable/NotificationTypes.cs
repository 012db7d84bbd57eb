using System;
using MiroNor.Authorization.API.Runtime.Common.Domains;
using MiroNor.Common.Attributes;
using MiroNor.Common.Converters;
using MiroNor.Common.Draw;
using MiroNor.Common.Draw.Extensions;
using MiroNor.Common.IO;
using MiroNor.Common.Json;
using MiroNor.Common.Text.Extensions;
using Newtonsoft.Json;

namespace MiroNor.Authorization.Portable
{
    internal static class NotificationTypes
    {
        /// <summary>
        /// Gets notification type for indicating failure of uploading log.
        /// </summary>
        public static readonly Guid SendingLogsFailed = Guid.NewGuid();
    }
}
