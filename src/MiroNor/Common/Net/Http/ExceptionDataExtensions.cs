/*
 * Tags an exception's Data dictionary with the operation, and optionally the roles, it came from,
 * then returns the same exception so it can be thrown inline.
 */
using System;
using MiroNor.Common.Net.Http.Descriptors;

namespace MiroNor.Common.Net.Http
{
    public static class ExceptionDataExtensions
    {
        public static Exception StampOperationInfo(this Exception @this, IOperationDescriptor operationDescriptor, string[] roles = null)
        {
            // The value is "Type.Method" from the descriptor's MethodInfo, or only the method name
            // when there is no declaring type; an existing entry is overwritten.
            @this.Data["X-D-Operation"] = operationDescriptor.MethodInfo.DeclaringType != null ? operationDescriptor.MethodInfo.DeclaringType.Name + "." + operationDescriptor.MethodInfo.Name : operationDescriptor.MethodInfo.Name;

            if(roles != null)
            {
                @this.Data["X-D-OperationRoles"] = String.Join(",", roles);
            }
            
            return @this;
        }
    }
}
