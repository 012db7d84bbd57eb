using MiroNor.Common.Annotations;
using MiroNor.Common.Text;

namespace MiroNor.Configuration.Common.Model
{
    /// <summary>
    /// Represents a constraint on the allowable value of a particular Setting.
    /// </summary>
    public interface ISettingConstraint
    {
        /// <summary>
        /// The name of a constraint.
        /// </summary>
        [NotNull]
        MultiLingualText Name { get; }

        /// <summary>
        /// The script that will be evaluated against a candidate value to test feasibility.
        /// </summary>
        [NotNull]
        string Script { get; }
    }
}
