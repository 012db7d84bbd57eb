/*
 * Data contract that carries an audio payload keyed by a Guid; setting Content also updates Size
 * to match it.
 */
namespace MiroNor.Common.Text
{
    using System;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "")]
    public class BinaryAudio
    {
        [DataMember]
        public Guid Key { get; set; }

        private byte[] content;

        [DataMember]
        public byte[] Content
        {
            get => content;
            set
            {
                content = value;
                // Null content sets Size to 0. Size keeps its own setter, so it can still be
                // changed afterwards independently of Content.
                Size = value?.Length ?? 0;
            }
        }

        [DataMember]
        public int Size { get; set; }
    }
}
