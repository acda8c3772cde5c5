/*
 * Returns an audio URL for a message id and language, with a success flag and failure reason.
 * Deserialize reads these fields in the order SerializeInternal writes them, both ahead of the
 * base fields.
 */
using System;
using System.IO;
using System.Text;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;

namespace RaldeNor.Model.Messages.Server {
    public class ServerChatMessageTtsResponse : MessageBase {
        public Guid TtsMessageId { get; set; }
        public Language TranslatedTo { get; set; }
        public string AudioUrl { get; set; }
        public bool Success { get; set; }
        public string FailureReason { get; set; }

        protected override void DeserializeInternal(BinaryReader reader) {
            TtsMessageId = reader.ReadGuid();
            TranslatedTo = reader.ReadEnum<Language>();
            AudioUrl = reader.ReadString(Encoding.UTF8);
            Success = reader.ReadBoolean();
            FailureReason = reader.ReadString(Encoding.UTF8);

            base.DeserializeInternal(reader);
        }

        protected override void SerializeInternal(BinaryWriter writer) {
            writer.Write(TtsMessageId);
            writer.Write(TranslatedTo);
            // A null URL or reason goes out as an empty string, so a failed response reads back
            // with an empty AudioUrl rather than null.
            writer.Write(AudioUrl ?? string.Empty, Encoding.UTF8);
            writer.Write(Success);
            writer.Write(FailureReason ?? string.Empty, Encoding.UTF8);

            base.SerializeInternal(writer);
        }
    }
}
