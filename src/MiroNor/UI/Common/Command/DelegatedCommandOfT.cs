/*
 * A command whose CanExecute and ExecuteAsync call the delegates given at construction, with an
 * optional declared ReturnType.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Parameters;

namespace MiroNor.UI.Common.Command
{
    public class DelegatedCommand<T> : CommandBase<T>
    {
        private readonly Func<T, bool>       _canExecute;
        private readonly Func<T, Task> _execute;

        /// <summary>
        /// The constructor is protected internal, so only this assembly or a subclass can create
        /// instances. returnType defaults to no result.
        /// </summary>
        protected internal DelegatedCommand( Func<T, Task> execute, Func<T, bool> canExecute, ValueTypes returnType = ValueTypes.Undefined )
        {
            _execute   = execute;
            _canExecute = canExecute;
            ReturnType  = returnType;
        }

        public override bool CanExecute( T cmdArg )
        {
            return _canExecute( cmdArg );
        }

        public override Task ExecuteAsync( T parameter )
        {
            return _execute( parameter );
        }
    }
}
