namespace MiroNor.Common.Text
{
    using System;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "")]
    public class BinaryAudio
    {
        [DataMember]
        public Guid Key { get; set; }

        [DataMember]
        public byte[] Content
        {
            get => Size <= 0 ? null : new byte[Size];
            set => Size = value?.Length ?? 0;
        }

        [DataMember]
        public int Size { get; set; }
    }
}
