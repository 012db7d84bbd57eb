using System.Threading.Tasks;

namespace MiroNor.Common.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Uses a value without doing anything with it: fire and forget for a task (its failure is observed, so it
        /// does not surface as an unobserved task exception), a way to evaluate a property for its side effect otherwise.
        /// </summary>
        public static void Touch<T>(this T value)
        {
            // Reading t.Exception marks the fault as observed. A value that is not a Task is left
            // alone.
            if (value is Task task)
                task.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
