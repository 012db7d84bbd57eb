/*
 * Declares one status contribution: its visibility, an optional urgency flag, optional key-value
 * data and a status line, plus an Updated event that passes the changed item.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Application.Status
{
    public interface IAppStatusNotificationInfo
    {
        bool IsVisible { get; }

        [CanBeNull]
        bool? Urgency { get; }

        [CanBeNull]
        IEnumerable<KeyValuePair<string, object>> Data { get; }

        string StatusLine { get; }

        event Action<IAppStatusNotificationInfo> Updated;
    }
}
