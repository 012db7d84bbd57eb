using System.Collections.Generic;
using MiroNor.Common.Application.Permissions;

namespace MiroNor.NotificationReceiver.Portable
{
    /// <summary>
    /// The permission requests the app registers at start.
    /// </summary>
    public interface IPermissions : IEnumerable<IPermissionRequestWithResult>
    {
    }
}
