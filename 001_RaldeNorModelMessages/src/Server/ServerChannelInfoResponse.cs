/*
 * Returns one page of a channel's users, followed by channel metadata and a success flag. Users
 * are nested UserInfo records, each with its own version prefix, and the page number follows them.
 * Metadata is present from 1.1, and the flag and reason from 1.3.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using RaldeNor.Extensions;
using RaldeNor.Model.CustomTypes;
using RaldeNor.Model.Messages.Common;

namespace RaldeNor.Model.Messages.Server {
    public class ServerChannelInfoResponse : MessageBase {
        public string ChannelName { get; set; }

        private List<UserInfo> _users = new List<UserInfo>();
        public List<UserInfo> Users => _users;
        public int Page { get; set; }

        private List<MetadataEntry> _metadata = new List<MetadataEntry>();
        public List<MetadataEntry> Metadata => _metadata;

        /// <summary>
        /// Defaults to true, so a response read below 1.3, which carries no flag, reports success.
        /// </summary>
        public bool Success { get; set; } = true;
        public string FailureReason { get; set; }

        protected override void SerializeInternal(BinaryWriter writer) {
            writer.Write(ChannelName, Encoding.UTF8);
            writer.Write(Users.Count);
            foreach (var user in Users)
                user.Serialize(writer);
            writer.Write(Page);

            if (ApiVersion >= new Version(1, 1)) {
                // Write metadata
                writer.Write(Metadata.Count);
                foreach (var metadata in Metadata) {
                    writer.Write(metadata.Key, Encoding.UTF8);
                    writer.Write(metadata.Value, Encoding.UTF8);
                }
            }

            if (ApiVersion >= new Version(1, 3)) {
                writer.Write(Success);
                // A null reason goes out as an empty string, so after a round trip FailureReason
                // is empty rather than null.
                writer.Write(FailureReason ?? string.Empty, Encoding.UTF8);
            }

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader) {
            ChannelName = reader.ReadString(Encoding.UTF8);

            // Cleared before filling, so a reused instance keeps no users from an earlier read.
            Users.Clear();
            var userCount = reader.ReadInt32();
            for (var i = 0; i < userCount; i++) {
                var user = new UserInfo();
                user.Deserialize(reader);
                Users.Add(user);
            }

            Page = reader.ReadInt32();

            if (ApiVersion >= new Version(1, 1)) {
                // Read metadata
                Metadata.Clear();
                var metadataCount = reader.ReadInt32();
                for (var i = 0; i < metadataCount; i++) {
                    Metadata.Add(new MetadataEntry() {
                        Key = reader.ReadString(Encoding.UTF8),
                        Value = reader.ReadString(Encoding.UTF8)
                    });
                }
            }


            // This block must stay after the metadata block. At 1.3 the reader expects metadata
            // first, then the flag and reason.
            if (ApiVersion >= new Version(1, 3)) {
                Success = reader.ReadBoolean();
                FailureReason = reader.ReadString(Encoding.UTF8);
            }

            base.DeserializeInternal(reader);
        }
    }
}
