/*
 * Extends the whisper history with a next-page key, written ahead of the message list and the
 * MessageBase fields.
 */
using System;
using System.IO;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerWhisperHistoryPagedResponse : ServerWhisperHistoryResponse
    {
        public Guid? NextPageKey { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            // A missing next page is encoded as Guid.Empty, and reading turns Guid.Empty back into
            // an unset (null) key.
            writer.Write(NextPageKey ?? Guid.Empty);

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            var incomingKey = reader.ReadGuid();
            if (incomingKey != Guid.Empty)
            {
                NextPageKey = incomingKey;
            }

            base.DeserializeInternal(reader);
        }
    }
}
