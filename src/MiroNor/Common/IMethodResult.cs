namespace MiroNor.Common {
    /// <summary>
    /// Marks the results of method executions (<see cref="MethodResult"/> and <see cref="MethodResult{T}"/>).
    /// </summary>
    public interface IMethodResult {
    }
}
