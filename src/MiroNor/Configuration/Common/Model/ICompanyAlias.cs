/*
 * Exposes a non-null alias name and a company record that may be null.
 */
using MiroNor.Common.Annotations;

namespace MiroNor.Configuration.Common.Model
{
    public interface ICompanyAlias
    {
        [NotNull]
        string Name { get; }

        [CanBeNull]
        ICompanyInfo Company { get; }
    }
}
