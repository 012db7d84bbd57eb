/*
 * Signed-in event delegate that receives only the event arguments, with no sender.
 */
namespace MiroNor.Authorization.Portable
{
    public delegate void SignedInEventHandler(SignedInEventArgs e);
}
