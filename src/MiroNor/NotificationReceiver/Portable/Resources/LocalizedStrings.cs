/*
 * Gives every instance one shared Strings object, created on first read.
 */
namespace MiroNor.NotificationReceiver.Portable.Resources
{
    public class LocalizedStrings
    {
        private static Strings _strings;
        public Strings Strings => _strings ?? (_strings = new Strings());
    }
}
