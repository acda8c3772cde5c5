/*
 * Requests deletion of a whisper message by its Guid id, which is written ahead of the base fields
 * and read back in the same order.
 */
using System;
using System.IO;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientDeleteWhisperMessageRequest : ClientMessageBase
    {
        public Guid MessageIdToDelete { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(MessageIdToDelete);
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            MessageIdToDelete = reader.ReadGuid();
            base.DeserializeInternal(reader);
        }
    }
}
