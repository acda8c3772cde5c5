/*
 * Returns a translated message: id, target language, text, success flag and failure reason, read
 * in the same order they are written and before the base fields. Null text and reason are written
 * as empty strings, so they read back empty, not null.
 */
using System;
using System.IO;
using System.Text;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;

namespace RaldeNor.Model.Messages.Server {
    public class ServerChatMessageTranslationResponse : MessageBase {
        public Guid TranslatedMessageId { get; set; }
        public Language TranslatedTo { get; set; }
        public string TranslatedContent { get; set; }
        public bool Success { get; set; }
        public string FailureReason { get; set; }

        protected override void DeserializeInternal(BinaryReader reader) {
            TranslatedMessageId = reader.ReadGuid();
            TranslatedTo = reader.ReadEnum<Language>();
            TranslatedContent = reader.ReadString(Encoding.UTF8);
            Success = reader.ReadBoolean();
            FailureReason = reader.ReadString(Encoding.UTF8);

            base.DeserializeInternal(reader);
        }

        protected override void SerializeInternal(BinaryWriter writer) {
            writer.Write(TranslatedMessageId);
            // The language is read back with ReadEnum<Language>, so both sides must share the same
            // Language enum definition.
            writer.Write(TranslatedTo);
            writer.Write(TranslatedContent ?? string.Empty, Encoding.UTF8);
            writer.Write(Success);
            writer.Write(FailureReason ?? string.Empty, Encoding.UTF8);

            base.SerializeInternal(writer);
        }
    }
}
