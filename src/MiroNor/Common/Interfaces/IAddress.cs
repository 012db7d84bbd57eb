namespace MiroNor.Common.Interfaces
{
    /// <summary>
    /// A way to reach a user, e.g. Type "email" with Value "alice@example.com".
    /// </summary>
    public interface IAddress
    {
        string Name { get; }

        /// <summary>
        /// Matched case-insensitively against filter keys in IsMatching.
        /// </summary>
        string Type { get; }

        string Value { get; }
    }
}
