/*
 * Provides Registrar.Null, a shared IRegistrar whose TryRegister does nothing and returns
 * TaskEx.False.
 */
using System.Threading.Tasks;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Device
{
    public sealed class Registrar
    {
        private class NullRegistrar : IRegistrar
        {
            public Task<bool> TryRegister()
            {
                return TaskEx.False;
            }
        }

        /// <summary>
        /// One instance shared by all callers.
        /// </summary>
        public static readonly IRegistrar Null = new NullRegistrar();
    }
}
