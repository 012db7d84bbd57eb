/*
 * Fans each logging call out to a fixed list of log services, one after another in list order,
 * with the same arguments. The list is copied at construction, so later changes to the passed
 * sequence aren't seen. An exception from one service propagates at once, and the services after
 * it aren't called.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Common.Log
{
    public sealed class CompositeLogService : IClosableLogService
    {
        private readonly IEnumerable<ILogService> _logServices;

        public CompositeLogService(IEnumerable<ILogService> logServices)
        {
            if (logServices == null)
                throw new ArgumentNullException("logServices");
            // Null is rejected above; an empty sequence is allowed and makes every call a no-op.
            _logServices = logServices.ToList();
        }

        public void ContextRootRegister(Guid context, string appId, string module, string title,
            string host)
        {
            foreach (var logService in _logServices)
                logService.ContextRootRegister(context, appId, module, title, host);
        }

        public void ContextRegister(Guid context, string appId, string module, string title,
            Guid parentContext)
        {
            foreach (var logService in _logServices)
                logService.ContextRegister(context, appId, module, title, parentContext);
        }

        public void ContextDeregister(Guid context)
        {
            foreach (var logService in _logServices)
                logService.ContextDeregister(context);
        }

        public void ContextLink(Guid contextFrom, Guid contextTo)
        {
            foreach (var logService in _logServices)
                logService.ContextLink(contextFrom, contextTo);
        }

        public void Log(Guid context, IMessage message, IDictionary<string, object> parameters, DateTime timestamp)
        {
            foreach (var logService in _logServices)
                logService.Log(context, message, parameters, timestamp);
        }

        public void Close()
        {
            foreach (var logService in _logServices)
            {
                // Only services that implement IClosableLogService are closed; a service wrapped
                // in DontCloseLogService fails this cast and stays open.
                var closableService = logService as IClosableLogService;
                if (closableService != null)
                    closableService.Close();
            }
        }
    }
}
