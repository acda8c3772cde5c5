/*
 * A server chat message made of send time, channel, content, sender and id, followed by the base
 * body. The layout depends on ApiVersion: the application id appears only below 1.0, the message
 * id from 0.3 and metadata from 1.7. The sender is a nested UserInfo with its own version prefix
 * and gates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using RaldeNor.Extensions;
using RaldeNor.Model.Messages.Common;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages.Server {
    public class ServerChatMessage : MessageBase {
        public Guid MessageId { get; set; }
        public Guid ApplicationId { get; set; }
        public DateTime SentAt { get; set; }
        public string ChannelName { get; set; }
        public string Content { get; set; }
        public UserInfo FromUser { get; set; }

        private List<MetadataEntry> _metadata = new List<MetadataEntry>();
        public List<MetadataEntry> Metadata => _metadata;

        protected override void SerializeInternal(BinaryWriter writer) {
            // A null or empty channel name or content raises ArgumentException. This happens
            // before any body field is written, but after MessageBase has already written the
            // version.
            if (string.IsNullOrEmpty(ChannelName) || string.IsNullOrEmpty(Content))
                throw new ArgumentException("Cannot send server chat message without valid channel id or payload.");

            // For example, version 0.9 writes the application id as a string here, while 1.0 and
            // later omit it.
            if (ApiVersion.Major < 1)
                writer.Write(ApplicationId.ToString(), Encoding.UTF8);
            // The round-trip "O" format keeps the DateTimeKind, which the reader restores with
            // DateTimeStyles.RoundtripKind.
            writer.Write(SentAt.ToString("O", CultureInfo.InvariantCulture), Encoding.UTF8);
            writer.Write(ChannelName, Encoding.UTF8);
            writer.Write(Content, Encoding.UTF8);
            FromUser.Serialize(writer);

            // MessageId follows the sender record, so its byte position depends on the sender's
            // own version-gated length.
            if (ApiVersion >= new Version(0, 3))
                writer.Write(MessageId);

            if (ApiVersion >= new Version(1, 7)) {
                // Write metadata
                writer.Write(Metadata.Count);
                foreach (var metadata in Metadata) {
                    writer.Write(metadata.Key, Encoding.UTF8);
                    writer.Write(metadata.Value, Encoding.UTF8);
                }
            }

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader) {
            if(ApiVersion.Major < 1)
                ApplicationId = Guid.Parse(reader.ReadString(Encoding.UTF8));
            SentAt = DateTime.Parse(reader.ReadString(Encoding.UTF8), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            ChannelName = reader.ReadString(Encoding.UTF8);
            Content = reader.ReadString(Encoding.UTF8);

            FromUser = new UserInfo();
            FromUser.Deserialize(reader);

            if (ApiVersion >= new Version(0, 3))
                MessageId = reader.ReadGuid();

            if (ApiVersion >= new Version(1, 7)) {
                // Read metadata
                var metadataCount = reader.ReadInt32();
                for (var i = 0; i < metadataCount; i++) {
                    Metadata.Add(new MetadataEntry() {
                        Key = reader.ReadString(Encoding.UTF8),
                        Value = reader.ReadString(Encoding.UTF8)
                    });
                }
            }

            base.DeserializeInternal(reader);
        }
    }
}
