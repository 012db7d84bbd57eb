/*
 * Checks whether a role is reachable from a set of roles by a depth-first walk through their
 * ImplicitRoles, comparing by Id.
 */
using System.Collections.Generic;
using MiroNor.Authorization.Common.Model;

namespace MiroNor.Authorization.Common.Extensions
{
    public static class RoleExtensions
    {
        public static bool IsImplicit(this IRoleInfo role, IEnumerable<IRoleInfo> implicitRoles)
        {
            // Ids already expanded are recorded so cycles and shared roles are walked once; with A
            // implying B and B implying A, the walk stops after expanding each once.
            HashSet<System.Guid> processedRoles = new HashSet<System.Guid>();

            bool IsImplicit(IEnumerable<IRoleInfo> roles)
            {
                foreach (var nested in roles)
                {
                    if (nested.Id == role.Id)
                        return true;

                    if (!processedRoles.Contains(nested.Id))
                    {
                        processedRoles.Add(nested.Id);
                        if (IsImplicit(nested.ImplicitRoles))
                            return true;
                    }
                }

                return false;
            }

            return IsImplicit(implicitRoles);
        }
    }
}
