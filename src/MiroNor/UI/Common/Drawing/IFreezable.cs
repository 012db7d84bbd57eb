/*
 * Lets an object report whether it can be frozen and freeze itself.
 */
namespace MiroNor.UI.Common.Drawing
{
    public interface IFreezable
    {
        bool CanFreeze { get; }

        bool IsFrozen { get; }

        void Freeze();
    }
}
