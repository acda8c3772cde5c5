/*
 * Requests a page of whisper history, with a layout that depends on ApiVersion. The user id is
 * sent only for major version 0, then the new-only flag, then a page key Guid from 1.2, then a
 * message direction from 1.4, then the base fields.
 */
using System;
using System.Text;
using System.IO;
using RaldeNor.Extensions;
using RaldeNor.Model.CustomTypes;
using RaldeNor.Model.Enums;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientWhisperHistoryPagedRequest : ClientMessageBase
    {
        public string UniqueUserId { get; set; }
        public bool NewMessagesOnly { get; set; }
        public Guid? PageKey { get; set; }
        public MessageDirection MessageDirection { get; set; } = MessageDirection.Received;

        protected override void SerializeInternal(BinaryWriter writer)
        {
            if (ApiVersion.Major < 1)
            {
                writer.Write(UniqueUserId, Encoding.UTF8, false);
            }
            writer.Write(NewMessagesOnly);
  
            if (ApiVersion >= new Version(1, 2))
            {
                // A missing page key is written as Guid.Empty, and the reader turns Guid.Empty
                // back into null, so null survives a round trip.
                writer.Write(PageKey ?? Guid.Empty);
            }

            if (ApiVersion >= new Version(1, 4))
            {
                // Writer and reader must gate on the same versions; a reader at 1.3 expects no
                // direction bytes.
                writer.Write(MessageDirection);
            }

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            if (ApiVersion.Major < 1)
            {
                UniqueUserId = reader.ReadString(Encoding.UTF8, false);
            }
            NewMessagesOnly = reader.ReadBoolean();

            if (ApiVersion >= new Version(1, 2))
            {
                Guid pageKey = reader.ReadGuid();
                if (pageKey != Guid.Empty)
                {
                    PageKey = pageKey;
                }
            }

            if (ApiVersion >= new Version(1, 4))
            {
                MessageDirection = reader.ReadEnum<MessageDirection>();
            }

            base.DeserializeInternal(reader);
        }
    }
}
