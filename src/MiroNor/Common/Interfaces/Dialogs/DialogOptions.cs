/*
 * Base options shared by all dialogs: a required title, a required message, and the cancellation
 * token that closes the dialog.
 */
using System;
using System.Threading;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Interfaces.Dialogs
{
    public abstract class DialogOptions
    {
        protected DialogOptions([NotNull] string title, [NotNull] string message, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Whitespace-only text is rejected just like null, in both cases with
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(title))
                throw new ArgumentNullException(nameof(title));
            if (string.IsNullOrWhiteSpace(message))
                throw new ArgumentNullException(nameof(message));

            Title = title;
            Message = message;
            CancellationToken = cancellationToken;
        }

        [NotNull]
        public virtual string Title { get; }
        [NotNull]
        public virtual string Message { get; }

        /// <summary>
        /// The default token never cancels. The dialog then closes only through a button action.
        /// </summary>
        public virtual CancellationToken CancellationToken { get; }

    }
}
