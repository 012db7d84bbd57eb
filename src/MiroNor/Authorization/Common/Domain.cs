using System;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Interfaces;
using System.Threading;

namespace MiroNor.Authorization.Common
{
    [Serializable]
    public sealed class Domain : IDomain
    {
        public Guid Huid { get; set; }

        public string Name { get; set; }

        [NotNull]
        public static IDomain Null { get; } = new NullDomain();

        /// <summary>
        /// Null object. Reading any member throws, so a missing domain fails loudly instead of
        /// yielding an empty id. Callers compare against Domain.Null by reference.
        /// </summary>
        private class NullDomain : IDomain
        {
            public Guid Huid => throw _exception;

            public string Name => throw _exception;
            
            private readonly InvalidOperationException _exception = new InvalidOperationException("Null domain should not be used.");
        }
        
        [NotNull]
        public static IDomain Current
        {
#pragma warning disable 618
            // Precedence is CurrentFallback, then the async-local override, then the principal's
            // domain, else Null. The result is never null.
            get
            {
                // use this, to completely ignore any other domain setting
                if (CurrentFallback != null)
                    return CurrentFallback;
                
                // support explicit DOMAIN SWITCHING
                var current = DomainOverride.Get();
                if (current != null)
                    return current;
                
                // fetch context Domain - it has value only for registered user
                return PrincipalIdentity.Current?.Domain ?? Null;
            }
#pragma warning restore 618
        }

        /// <summary>
        /// Use the async aware <see cref="Override"/> method instead!
        /// </summary>
        [Obsolete("Use the async aware Override method instead!")]
        public static IDomain CurrentFallback { get; set; }
        
        /// <summary>
        /// Allows setting an AsyncLocal domain override.
        /// Allows domain switching inside the current call context (including async calls), and restores the previous value on Dispose.
        /// Use for explicit domain switching in the code like this:
        /// <code>
        /// Task DoStuffInContext(IDomain otherContext)
        /// {
        ///    using (Domain.Override(otherContext) // &lt;-- won't go beyond the scope of this using block
        ///    {
        ///       ... awaited calls, use Domain.Current to get otherContext ...
        ///    }
        /// }
        /// </remarks>
        [NotNull]
        public static IDisposable Override([NotNull] IDomain value) => DomainOverride.Set(value);

        /// <summary>
        /// Ensures that Domain.Current value (which is request context based) may be obtained
        /// anywhere throughout the current call context (including all the continuations which spawn async code).
        /// Use if asynchronous processing is the responsibility of the caller and if they don't return the asynchronous 
        /// task for awaiting. Calling `EnsureCurrentThroughoutCallContext` will capture the context of the call. 
        /// It can be used e.g. like this:
        /// <code>
        /// Task ProcessDomainContextDependent()
        /// {
        ///    var domain = Domain.Current; // &lt;-- gets domain from the current (request) context
        ///    
        ///    using (Domain.EnsureCurrentThroughoutCallContext())
        ///    {
        ///       return Task.Run(async () =>
        ///       {
        ///          await DatabaseAccess();
        ///          DoFileProcessing();
        ///          await ShallWeDoanotherDatabaseOp();
        ///          
        ///          var newDomain = Domain.Current; // &lt;-- gets the same domain
        ///       }
        ///    }
        /// }
        /// </remarks>
        [NotNull]
        public static IDisposable EnsureCurrentThroughoutCallContext() => DomainOverride.Set(Current);
        
        /// <summary>
        /// Overrides form a linked stack kept in an AsyncLocal, so each async flow sees its own top
        /// entry.
        /// </summary>
        private static class DomainOverride
        {
            private static readonly AsyncLocal<ContextWrapper> CurrentValue = new AsyncLocal<ContextWrapper>();

            [NotNull]
            public static IDisposable Set([NotNull] IDomain toOverride)
            {
                var currentValue = CurrentValue.Value;
                
                var result = new ContextWrapper(toOverride, currentValue);

                // Pushes the new wrapper. The previous top stays reachable through Previous so it
                // can be restored on dispose.
                CurrentValue.Value = result;
                
                return result;
            }

            [CanBeNull]
            public static IDomain Get()
            {
                var currentValue = CurrentValue.Value;
                
                // A wrapper disposed while not on top, e.g. from another flow, could not reset the
                // value then. It is popped lazily here instead.
                if (currentValue?.IsDisposed == true)
                    currentValue = currentValue.RestorePrevious();

                return currentValue?.Wrapped;
            }

            private class ContextWrapper : MarshalByRefObject, IDisposable
            {
                public bool IsDisposed { get; private set; }
                
                public IDomain Wrapped { get; }
                
                public ContextWrapper Previous { get; }

                public ContextWrapper(IDomain wrapped, ContextWrapper previous)
                {
                    Wrapped = wrapped;
                    Previous = previous;
                }

                public void Dispose()
                {
                    IsDisposed = true;
                    RestorePrevious();
                }

                public ContextWrapper RestorePrevious()
                {
                    // Only the wrapper currently on top in this flow may pop. Disposing an inner
                    // one just marks it, and it is skipped later.
                    if (CurrentValue.Value != this)
                        return null;

                    var result = Previous;
                    // Skips disposed entries, so out-of-order disposal never brings back a domain.
                    // Example: push A, push B, dispose A (only marked), dispose B: the walk passes
                    // A and ends at null.
                    while (result != null)
                    {
                        if (!result.IsDisposed)
                            break;

                        result = result.Previous;
                    }

                    CurrentValue.Value = result;
                    
                    return result;
                }
            }
        }
    }
}
