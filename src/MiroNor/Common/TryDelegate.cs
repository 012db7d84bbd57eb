namespace MiroNor.Common {
    /// <summary>
    /// A method in the style of the TryParse methods: returns whether it succeeded and gives its result in an out parameter.
    /// </summary>
    public delegate bool TryDelegate<in TArg, TResult>(TArg arg, out TResult result);
}
