/*
 * Acknowledges that a whisper message was received by sending its Guid id ahead of the base
 * fields. The reader takes the Guid first, then hands off to the base.
 */
using System;
using System.IO;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientWhisperMessageReceivedRequest : ClientMessageBase
    {
        public Guid ReceivedMessageId { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(ReceivedMessageId);

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            ReceivedMessageId = reader.ReadGuid();

            base.DeserializeInternal(reader);
        }
    }
}
