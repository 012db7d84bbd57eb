/*
 * Holds the fixed Huid for the authorization definitions domain.
 */
using MiroNor.Common;

namespace MiroNor.Authorization.Common
{
    public static class Domains
    {
        public static readonly Huid Definitions = new Huid(Huid.Apps.Authorization, 4, 1);
    }
}
