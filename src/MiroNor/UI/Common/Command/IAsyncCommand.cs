/*
 * Extends ICommand with an awaitable execute and a declared return value type; the generic form
 * adds an overload with a typed parameter and is contravariant in that parameter.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.UI.Common.Command
{
    public interface IAsyncCommand : ICommand
    {
        ValueTypes ReturnType { get; }

        Task ExecuteAsync(object? parameter);
    }

    public interface IAsyncCommand<in TParameter> : IAsyncCommand
    {
        Task ExecuteAsync(TParameter? parameter);
    }
}
