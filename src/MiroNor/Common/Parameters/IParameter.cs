/*
 * Adds a name to typed values, and joins it with the settable typed-value interfaces, both untyped
 * and typed by T.
 */
namespace MiroNor.Common.Parameters
{
    /// <summary>
    /// A named typed value.
    /// </summary>
    public interface IParameter : ITypedValue
    {
        string Name { get; }
    }

    public interface IMutableParameter : IParameter, IMutableTypedValue
    {
    }

    public interface IMutableParameter<T> : IMutableParameter, IMutableTypedValue<T>
    {
    }
}
