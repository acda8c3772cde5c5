/*
 * Asks for a translation of an existing message, identified by its id, into a target language. The
 * id is written as a Guid and the language as an enum, in that order, followed by the base fields.
 * DeserializeInternal reads them back in the same order. Validate rejects an empty id and
 * Language.NotDefined.
 */
using System;
using System.IO;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;

namespace RaldeNor.Model.Messages.Client
{
    /// <summary>
    /// Request for automatically translated chat message.
    /// </summary>
    public class ClientChatMessageTranslationRequest : ClientMessageBase
    {
        public Guid TranslateMessageId { get; set; }
        /// <summary>
        /// Defaults to English, so the language check in Validate passes unless a caller sets
        /// NotDefined.
        /// </summary>
        public Language TranslateTo { get; set; } = Language.English;

        protected override void DeserializeInternal(BinaryReader reader)
        {
            TranslateMessageId = reader.ReadGuid();
            TranslateTo = reader.ReadEnum<Language>();
            base.DeserializeInternal(reader);
        }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(TranslateMessageId);
            writer.Write(TranslateTo);
            base.SerializeInternal(writer);
        }

        public override void Validate()
        {
            if (TranslateMessageId == Guid.Empty)
            {
                throw new ArgumentException("Cannot send text translation request without a valid message id.");
            }
            if(TranslateTo == Language.NotDefined)
            {
                throw new ArgumentException("Cannot send text translation request without specifying target language.");
            }
            base.Validate();
        }
    }
}
