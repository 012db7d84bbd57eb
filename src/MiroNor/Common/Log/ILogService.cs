/*
 * Declares a WCF service contract whose operations are all one-way, so callers get no reply.
 * Contexts are registered by Guid, either as roots carrying a host name or as children of a parent
 * context. They are then linked, logged to with a message, parameters and timestamp, and
 * deregistered.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Log
{
   [ServiceContract]
   public interface ILogService
   {
      [OperationContract(IsOneWay = true)]
      void ContextRootRegister(Guid context, [NotNull] string appId, [NotNull] string module, [NotNull] string title,
         [NotNull] string host);

      [OperationContract(IsOneWay = true)]
      void ContextRegister(Guid context, [NotNull] string appId, [NotNull] string module, [NotNull] string title,
         Guid parentContext);

      [OperationContract(IsOneWay = true)]
      void ContextDeregister(Guid context);

      [OperationContract(IsOneWay = true)]
      void ContextLink(Guid contextFrom, Guid contextTo);

      [OperationContract(IsOneWay = true)]
      void Log(Guid context, [NotNull] IMessage message, [NotNull] IDictionary<string, object?> parameters,
         DateTime timestamp);
   }
}
