/*
 * Extension helpers on IAsyncCommand for commands that declare a result type.
 * ExecuteWithResultAsync runs the command and, when ReturnType is set, checks TRet against the
 * storage type of that ReturnType before awaiting the command's task as Task<TRet>.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Parameters;

namespace MiroNor.UI.Common.Command
{
    public static class AsyncCommandExtensions
    {
        public static bool HasReturnValue( this IAsyncCommand @this )
        {
            // ValueTypes.Undefined marks a command that yields no value.
            return @this.ReturnType != ValueTypes.Undefined;
        }

        public static async Task<TRet> ExecuteWithResultAsync<TRet>( this IAsyncCommand @this, object parameter )
        {
            if( !@this.HasReturnValue() )
            {
                await @this.ExecuteAsync( parameter );
                // A command without a declared result is still run, and the caller gets
                // default(TRet), e.g. null or 0.
                return default(TRet);
            }
            
            var retType  = typeof(TRet);
            var attrType = ValueTypeInfo.For( @this.ReturnType ).StorageType;

            if( retType != attrType )
                throw new Exception( $"The specified type '{retType}' differs from the return value type '{attrType}'." );

            try
            {
                // An InvalidCastException from the cast, or one surfacing from the awaited task,
                // yields default(TRet) instead of an exception.
                return await (Task<TRet>)@this.ExecuteAsync( parameter );
            }
            catch( InvalidCastException )
            {
                return default(TRet);
            }
        }
    }
}
