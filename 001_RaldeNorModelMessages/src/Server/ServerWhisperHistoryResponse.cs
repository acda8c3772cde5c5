/*
 * Carries a batch of whisper messages as an Int32 count followed by each ServerWhisperMessage's
 * own serialized form, then the MessageBase fields. The paged variant writes its key first and
 * then calls into this layout.
 */
using System.Collections.Generic;
using System.IO;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerWhisperHistoryResponse : MessageBase
    {
        private readonly List<ServerWhisperMessage> _whisperMessages = new List<ServerWhisperMessage>();
        public List<ServerWhisperMessage> WhisperMessages => _whisperMessages;

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(WhisperMessages.Count);
            foreach (var serverWhisperMessage in WhisperMessages)
            {
                serverWhisperMessage.Serialize(writer);
            }

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            // Messages are appended, each built fresh and filled from the stream; a count of zero
            // or less adds none.
            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var message = new ServerWhisperMessage();
                message.Deserialize(reader);
                WhisperMessages.Add(message);
            }

            base.DeserializeInternal(reader);
        }
    }
}
