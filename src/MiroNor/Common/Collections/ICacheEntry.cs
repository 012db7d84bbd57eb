namespace MiroNor.Common.Collections
{
    /// <summary>
    /// A value kept in a <see cref="Cache{TKey,TValue}"/> that wants to know when the cache drops it.
    /// </summary>
    public interface ICacheEntry
    {
        /// <summary>
        /// Called after the cache removed the entry because it was not used within the timeout.
        /// </summary>
        void OnTimedout();
    }
}
