/*
 * Hands out log contexts as children of the one parent context given at construction, passing
 * module and title straight to its CreateChild.
 */
namespace MiroNor.Common.Log
{
    public sealed class ChildLogContextFactory : ILogContextFactory
    {
        private readonly ILogContext _parentContext;

        public ChildLogContextFactory(ILogContext parentContext)
        {
            _parentContext = parentContext;
        }

        public ILogContext Create(string module, string title)
        {
            return _parentContext.CreateChild(module, title);
        }
    }
}
