namespace MiroNor.Common.Event
{
    /// <summary>
    /// A sequence and an event that has occured at that sequence.
    /// </summary>
    internal sealed class SequencedEvent
    {
        public readonly int Sequence;
        /// <summary>
        /// Holds either the deserialized event or the exception that prevented reading it.
        /// </summary>
        public readonly MethodResult<Event> Event;

        public SequencedEvent(int sequence, MethodResult<Event> @event)
        {
            Sequence = sequence;
            Event = @event;
        }
    }
}
