namespace MiroNor.Common.Interfaces
{
    /// <summary>
    /// A role granted to a user.
    /// </summary>
    public interface IRole
    {
        /// <summary>
        /// The role's name, the only thing a role carries here.
        /// </summary>
        string Name { get; }
    }
}
