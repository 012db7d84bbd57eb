/*
 * Marker behavior that only records a Type; Apply completes at once. Timeout behaviors expose one
 * as Reference to name their type in RemoveRequestBehavior.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Net.Http.Behaviors
{
    internal sealed class WebApiRequestBehaviorReference : IWebApiRequestBehavior
    {
        public WebApiRequestBehaviorReference(Type referencedType)
        {
            ReferencedType = referencedType;
        }

        public Type ReferencedType { get; }

        public Task Apply(WebApiRequestContext context)
        {
            return TaskEx.Completed;
        }
    }
}
