/*
 * Carries a private message between two users as sent by the server. Fields go out in a fixed
 * order behind version gates: a placeholder string before 0.5, the send time as round-trip text,
 * both users, the content, then the id from 0.6, the IsNew flag from 0.8 and the metadata from
 * 1.3. DeserializeInternal mirrors each gate, so changing the order or a gate in one method and
 * not the other misaligns every later field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;
using RaldeNor.Model.Messages.Common;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerWhisperMessage : MessageBase
    {
        private List<MetadataEntry> _metadata = new List<MetadataEntry>();

        public Guid MessageId { get; set; }
        public DateTime SentAt { get; set; }
        public UserInfo ToUser { get; set; }
        public UserInfo FromUser { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// Exposed as read-only, and DeserializeInternal appends entries to it without clearing.
        /// </summary>
        public List<MetadataEntry> Metadata => _metadata;
        public bool IsNew { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            // Layouts before 0.5 begin with a string slot that is always written as Guid.Empty in
            // text form and discarded on read.
            if (ApiVersion < new Version(0, 5))
            {
                writer.Write(Guid.Empty.ToString());
            }
            // The round-trip "O" format keeps the DateTimeKind and full tick precision, so a UTC
            // time ends in Z; the reader parses it with RoundtripKind to restore both.
            writer.Write(SentAt.ToString("O", CultureInfo.InvariantCulture), Encoding.UTF8, false);
            // ToUser and FromUser must be non-null here, and each writes its own fields through
            // Serialize.
            ToUser.Serialize(writer);
            FromUser.Serialize(writer);
            writer.Write(Content, Encoding.UTF8, false);
            if (ApiVersion >= new Version(0, 6))
            {
                writer.Write(MessageId);
            }
            if (ApiVersion >= new Version(0, 8))
            {
                writer.Write(IsNew);
            }
            if (ApiVersion >= new Version(1, 3))
            {
                writer.Write(Metadata.Count);
                foreach (var metadataEntry in Metadata)
                {
                    writer.Write(metadataEntry.Key, Encoding.UTF8, false);
                    writer.Write(metadataEntry.Value, Encoding.UTF8, false);
                }
            }
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            if (ApiVersion < new Version(0, 5))
            {
                reader.ReadString();
            }
            SentAt = DateTime.Parse(reader.ReadString(Encoding.UTF8, false), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            // New UserInfo instances are created before each read, so earlier values are never
            // reused.
            ToUser = new UserInfo();
            ToUser.Deserialize(reader);
            FromUser = new UserInfo();
            FromUser.Deserialize(reader);

            Content = reader.ReadString(Encoding.UTF8, false);
            if (ApiVersion >= new Version(0, 6))
            {
                MessageId = reader.ReadGuid();
            }
            if (ApiVersion >= new Version(0, 8))
            {
                IsNew = reader.ReadBoolean();
            }
            if (ApiVersion >= new Version(1, 3))
            {
                var metadataCount = reader.ReadInt32();
                for (var i = 0; i < metadataCount; i++)
                {
                    // Object initializers run in textual order, so Key is read before Value, which
                    // matches the write order above.
                    Metadata.Add(new MetadataEntry() { Key = reader.ReadString(Encoding.UTF8, false), Value = reader.ReadString(Encoding.UTF8, false)});
                }
            }
            base.DeserializeInternal(reader);
        }
    }
}
