namespace MiroNor.Common.Text
{
    using System.Collections.Generic;
    using Annotations;

    /// <summary>
    /// Substitutes the "{name}" placeholders of templates with values looked up by name.
    /// </summary>
    public interface ITemplateResolver
    {
        /// <summary>
        /// Returns <paramref name="template"/> with its placeholders resolved (recursively); every substitution made is added to <paramref name="templates"/>.
        /// </summary>
        [NotNull]
        string SubstituteTemplate([NotNull] string template, [CanBeNull] List<KeyValuePair<string, object>> templates);

        /// <summary>
        /// The value of <paramref name="name"/>, or <c>null</c> if unknown.
        /// </summary>
        [CanBeNull]
        object GetValue([NotNull] string name);
    }
}
