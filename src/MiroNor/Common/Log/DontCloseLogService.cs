/*
 * Passes every log service call unchanged to the wrapped service, while itself not implementing
 * IClosableLogService. CompositeLogService closes only services that pass that type check, so
 * wrapping a shared service here keeps it open when a composite holding it is closed.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Log
{
    public sealed class DontCloseLogService : ILogService
    {
        private readonly ILogService _logService;

        public DontCloseLogService([NotNull] ILogService logService)
        {
            // The NotNull mark is only an annotation; a null argument is stored and surfaces as an
            // exception on the first forwarded call.
            _logService = logService;
        }

        public void ContextRootRegister(Guid context, string appId, string module, string title, string host)
        {
            _logService.ContextRootRegister(context, appId, module, title, host);
        }

        public void ContextRegister(Guid context, string appId, string module, string title, Guid parentContext)
        {
            _logService.ContextRegister(context, appId, module, title, parentContext);
        }

        public void ContextDeregister(Guid context)
        {
            _logService.ContextDeregister(context);
        }

        public void ContextLink(Guid contextFrom, Guid contextTo)
        {
            _logService.ContextLink(contextFrom, contextTo);
        }

        public void Log(Guid context, IMessage message, IDictionary<string, object> parameters, DateTime timestamp)
        {
            _logService.Log(context, message, parameters, timestamp);
        }
    }
}
