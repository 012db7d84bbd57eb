using MiroNor.Common.Annotations;

namespace MiroNor.Common.Interfaces
{
    /// <summary>
    /// An object (usually an exception) that carries a message meant for the user, beside its technical one.
    /// </summary>
    public interface IHasDisplayMessage
    {
        /// <summary>
        /// The message to show to the user.
        /// </summary>
        [NotNull]
        string Message { get; }
    }
}
