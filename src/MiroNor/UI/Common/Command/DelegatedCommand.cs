using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;
using MiroNor.Linq;

namespace MiroNor.UI.Common.Command
{
    /// <summary>
    /// A parameterless command. It can only be built through the static factories because the
    /// constructor is private.
    /// </summary>
    public class DelegatedCommand : DelegatedCommand<object>
    {
        private DelegatedCommand([NotNull] Func<object, Task> execute,
            [NotNull] Func<object, bool> canExecute) : base(execute, canExecute)
        {
        }

        /// <summary>
        ///     A command object that executes a delegate function with support for return type and parameterized type.
        /// </summary>
        /// <typeparam name="TArg">the custom parameter type to be used.</typeparam>
        /// <typeparam name="TRet">the custom return type to be used.</typeparam>
        /// <param name="execute">The delegate function to be executed asynchronously.</param>
        /// <param name="returnType">The optional return type. If not set, it is infered from the return type of the delegate function.</param>
        /// <param name="canExecute">A delegate function to evaluate if the execute command could be run at that time.</param>
        /// <returns>a new delegated command. the return type of the delegate function can be read from <see cref="CommandBase.ReturnType" /></returns>
        [NotNull]
        public static DelegatedCommand<TArg> WithFunc<TArg, TRet>([NotNull] Func<TArg, Task<TRet>> execute,
            ValueTypes returnType = ValueTypes.None, [CanBeNull] Func<TArg, bool> canExecute = null)
        {
            // A missing predicate means the command can always run.
            canExecute = canExecute ?? (_ => true);
            // None asks for inference. With TRet as string, the type comes from
            // ValueTypeInfo.TypeFor(typeof(string)).
            returnType = returnType == ValueTypes.None ? ValueTypeInfo.TypeFor(typeof(TRet)) : returnType;
            return new DelegatedCommand<TArg>(execute, canExecute, returnType);
        }

        /// <summary>
        ///     A command object that executes a delegate function with support for parameterized type.
        /// </summary>
        /// <typeparam name="T">the custom parameter type to be used.</typeparam>
        /// <param name="execute">The delegate function to be executed asynchronously.</param>
        /// <param name="canExecute">A delegate function to check if the execute command could be run at that time.</param>
        /// <returns>a new delegated command.</returns>
        [NotNull]
        public static DelegatedCommand<T> WithFunc<T>([NotNull] Func<T, Task> execute,
            [CanBeNull] Func<T, bool> canExecute = null)
        {
            canExecute = canExecute ?? (_ => true);
            return new DelegatedCommand<T>(execute, canExecute);
        }

        /// <summary>
        ///     A command object that executes a delegate function.
        /// </summary>
        /// <param name="execute">The delegate function to be executed asynchronously.</param>
        /// <param name="canExecute">A delegate function to check if the execute command could be run at that time.</param>
        /// <returns>a new delegated command.</returns>
        [NotNull]
        public static DelegatedCommand WithFunc([NotNull] Func<Task> execute, [CanBeNull] Func<bool> canExecute = null)
        {
            canExecute = canExecute ?? (() => true);
            // The command parameter is discarded, since both delegates take no arguments.
            return new DelegatedCommand(_ => execute(), _ => canExecute());
        }

        /// <summary>
        ///     A command object that executes a delegate function.
        /// </summary>
        /// <param name="execute">The delegate function to be executed asynchronously.</param>
        /// <param name="canExecuteProperty">An observable that determines the CanExecute state of the command.</param>
        /// <param name="negateCanExecute">Set to true to reverse the CanExecute state of the command. Defaults to false.</param>
        /// <returns>a new delegated command.</returns>
        [NotNull]
        public static DelegatedCommand WithPropertyChain([NotNull] Func<Task> execute,
            [NotNull] [InstantHandle] Expression<Func<bool>> canExecuteProperty,
            bool negateCanExecute = false)
        {
            var canExecutePropertyChain = PropertyChain.New(canExecuteProperty);
            var command = new DelegatedCommand(_ => execute(), _ =>
            {
                // A chain without a value counts as false, so with negateCanExecute set the
                // command becomes executable.
                var canExecute = canExecutePropertyChain.HasValue && canExecutePropertyChain.Value;
                return negateCanExecute ? !canExecute : canExecute;
            });

            // Any change along the chain raises CanExecuteChanged, so listeners query CanExecute
            // again.
            canExecutePropertyChain.OnChange(command.RaiseCanExecuteChanged);

            return command;
        }
    }
}
