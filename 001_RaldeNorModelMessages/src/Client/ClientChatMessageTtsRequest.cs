/*
 * Asks for text-to-speech of an existing message. It sends a Guid message id and then a Language
 * value, followed by the base fields, and reads them back in the same order.
 */
using System;
using System.IO;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;

namespace RaldeNor.Model.Messages.Client
{
    /// <summary>
    /// Request for text-to-speech of a chat message.
    /// </summary>
    public class ClientChatMessageTtsRequest : ClientMessageBase
    {
        public Guid TtsMessageId { get; set; }
        /// <summary>
        /// Stays at the enum's default value unless it is set; Validate checks only TtsMessageId.
        /// </summary>
        public Language TranslateTo { get; set; }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            TtsMessageId = reader.ReadGuid();
            TranslateTo = reader.ReadEnum<Language>();
            base.DeserializeInternal(reader);
        }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(TtsMessageId);
            writer.Write(TranslateTo);
            base.SerializeInternal(writer);
        }

        public override void Validate()
        {
            if (TtsMessageId == Guid.Empty)
            {
                throw new ArgumentException("Cannot send text-to-speech request without a valid message id.");
            }
            base.Validate();
        }
    }
}
