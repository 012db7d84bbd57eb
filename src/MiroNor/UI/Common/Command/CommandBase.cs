/*
 * Base classes for asynchronous commands that also implement System.Windows.Input.ICommand.
 * CommandBase<TParameter> casts the untyped parameter to TParameter and routes it to the typed
 * ExecuteAsync and CanExecute overrides. The non-generic CommandBase fixes TParameter to object
 * and ignores the parameter. Failures in the untyped entry points become false, a discarded
 * exception, or an exception handed to TaskEx.FromException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Parameters;

namespace MiroNor.UI.Common.Command
{
    public abstract class CommandBase : CommandBase<object>
    {
        public abstract Task ExecuteAsync();

        public override Task ExecuteAsync( object parameter )
        {
            return ExecuteAsync();
        }

        public virtual bool CanExecute()
        {
            return true;
        }

        public override bool CanExecute( object parameter )
        {
            return CanExecute();
        }
    }

    public abstract class CommandBase<TParameter> : IAsyncCommand<TParameter>
    {
        public event EventHandler CanExecuteChanged;

        public abstract Task ExecuteAsync(TParameter parameter);

        public bool FireAndForget { get; set; }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged.Raise( this );
        }

        // ReSharper disable once FlagArgument
        public virtual bool CanExecute( TParameter parameter )
        {
            return true;
        }

        bool ICommand.CanExecute( [CanBeNull] object parameter )
        {
            try
            {
                // A null for a value-type TParameter would throw on the cast, so it is replaced
                // with a boxed default, e.g. 0 for int.
                if( parameter == null && typeof(TParameter).IsValueType )
                    parameter = default(TParameter);

                return CanExecute( (TParameter)parameter );
            }
            catch( Exception )
            {
                // Any exception, whether from a wrong parameter type or from the override, reports
                // the command as not executable.
                return false;
            }
        }

        void ICommand.Execute( [CanBeNull] object parameter )
        {
            try
            {
                var task = ExecuteAsync( (TParameter)parameter );
                // Waits for the task only when FireAndForget is off and no SynchronizationContext
                // is current. Exceptions from the cast, the start or the wait are discarded.
                if( !FireAndForget && SynchronizationContext.Current == null )
                    task.Wait();
            }
            catch( Exception )
            {
            }
        }

        Task IAsyncCommand.ExecuteAsync( [CanBeNull] object parameter )
        {
            try
            {
                return ExecuteAsync( (TParameter)parameter );
            }
            catch( Exception e )
            {
                // Synchronous exceptions, such as a failed cast, go to TaskEx.FromException rather
                // than escaping this call.
                return TaskEx.FromException( e );
            }
        }

        /// <summary>
        ///    This holds the return type of the command. By default it's <see cref="ValueTypes.Undefined" /> meaning there is no
        ///    return value expected.
        /// </summary>
        public virtual ValueTypes ReturnType { get; protected set; } = ValueTypes.Undefined;
    }
}
