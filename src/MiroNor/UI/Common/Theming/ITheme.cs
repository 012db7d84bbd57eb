/*
 * A theme has a string Name and a MultiLingualText DisplayName.
 */
using MiroNor.Common.Text;

namespace MiroNor.UI.Common.Theming
{
    public interface ITheme
    {
        string Name { get; }

        MultiLingualText DisplayName { get; }
    }
}
