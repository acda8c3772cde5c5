/*
 * Acknowledges a message by its id. The Guid is written before the ServerResponseMessageBase
 * fields and is read back in that same order.
 */
using System;
using System.IO;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server {
    public class ServerAck : ServerResponseMessageBase {
        public Guid MessageId { get; set; }

        protected override void SerializeInternal(BinaryWriter writer) {
            writer.Write(MessageId);
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader) {
            MessageId = reader.ReadGuid();
            base.DeserializeInternal(reader);
        }
    }
}
