/*
 * Defines parameter key strings, each made by appending a name to one shared prefix.
 */
namespace MiroNor.MessageCentre.Common
{
    public static class MessageCentreParameters
    {
        /// <summary>
        /// Must stay above the keys, since static initializers run in order and a still-null prefix
        /// would leave them unprefixed.
        /// </summary>
        private static readonly string ParameterPrefix = "mc.";
        
        public static readonly string CommunicationPort = ParameterPrefix + "CommunicationPort";
        
        public static readonly string IsCommunicationPortAvailable = ParameterPrefix + "IsCommunicationPortAvailable";
        
        public static readonly string AvailableReceivers = ParameterPrefix + "AvailableReceivers";
        
        public static readonly string SmsPhoneNumber = ParameterPrefix + "SmsPhoneNumber";
    }
}
