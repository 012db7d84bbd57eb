using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using MiroNor.Authorization.Common.Extensions;
using MiroNor.Common;
using MiroNor.Common.Exceptions;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Net.Http.Descriptors;
using MiroNor.Common.Net.Http.Dispatcher;

namespace MiroNor.Authorization.Common
{
	/// <summary>
	/// Operations without a role restriction pass; a missing identity gives 401, and an identity
	/// without any allowed role gives 403.
	/// </summary>
	public sealed class RoleBasedAccessRequestProcessor : IRequestProcessor
	{
		/// <summary>
		/// Roles are looked up once per operation descriptor and reused for later requests.
		/// </summary>
		private readonly ConcurrentDictionary<IOperationDescriptor, string[]> _rolesMapping = new ConcurrentDictionary<IOperationDescriptor, string[]>();

		public Task ProcessAsync(IDispatcherOperationContext operationContext)
		{
			// Check if user is in the allowed roles. First match allows access!
			return Task.Run(() =>
			{
				var principalIdentity = PrincipalIdentity.Current;

				// Cached roles; including nulls.
				string[] allowedRoles = _rolesMapping.GetOrAdd(operationContext.OperationDescriptor, GetRolesForOperation);

				// No roles available, so allow by default.
				if (allowedRoles == null)
				{
					return;
				}

				// Ensure we have identity available.
				if (principalIdentity == null)
				{
					throw new WebApiException("Not Authorized", HttpStatusCode.Unauthorized).StampOperationInfo(operationContext.OperationDescriptor, allowedRoles);
				}

				// Check if the principal has one of the allowed roles.
				foreach (string role in allowedRoles)
				{
					// Role names compare with ordinal, case-sensitive equality.
					if (principalIdentity.Roles.Any(r => r.Name == role))
					{
						return;
					}
				}

				throw new WebApiException("Not Allowed", HttpStatusCode.Forbidden).StampPrincipalInfo(principalIdentity).StampOperationInfo(operationContext.OperationDescriptor, allowedRoles);
			});
		}

		private string[] GetRolesForOperation(IOperationDescriptor descriptor)
		{
			return AllowedRolesAttribute.GetRoles(AllowedRolesAttribute.For(descriptor.MethodInfo));
		}
	}
}
