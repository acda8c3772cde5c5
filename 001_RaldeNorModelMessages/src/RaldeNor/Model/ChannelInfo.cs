/*
 * Describes a channel and its members as a message body that follows the version prefix. Each
 * member is a UserInfo written through its own Serialize, so every member carries its own version
 * prefix and version-gated fields. The silenced flag and the metadata list appear only for API
 * versions that support them. The reader must apply the same gates in the same order as the
 * writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RaldeNor.Extensions;
using RaldeNor.Model.CustomTypes;
using RaldeNor.Model.Messages;
using RaldeNor.Model.Messages.Common;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model {
    public class ChannelInfo : MessageBase {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public bool IsMember { get; set; }
        public bool IsSilenced { get; set; }
        public List<UserInfo> Members { get; set; } = new List<UserInfo>();

        private List<MetadataEntry> _metadata = new List<MetadataEntry>();
        public List<MetadataEntry> Metadata => _metadata;

        protected override void SerializeInternal(BinaryWriter writer) {
            // The Guid travels in its string form and is read back with Guid.Parse, which throws
            // on a malformed string.
            writer.Write(Id.ToString(), Encoding.UTF8);
            writer.Write(Name, Encoding.UTF8);
            writer.Write(IsDefault);
            writer.Write(IsMember);

            // The count prefix tells the reader how many UserInfo records follow. A count of zero
            // means no records follow.
            writer.Write(Members.Count);
            foreach (var member in Members)
                member.Serialize(writer);

            // This gate amounts to version 0.6 or later: 0.5 skips the flag, while 0.6 and 1.0
            // write it.
            if (ApiVersion.Major > 0 || ApiVersion.Minor >= 6)
                writer.Write(IsSilenced);

            if (ApiVersion >= new Version(1, 1)) {
                // Write metadata
                writer.Write(Metadata.Count);
                foreach (var metadata in Metadata) {
                    writer.Write(metadata.Key, Encoding.UTF8);
                    writer.Write(metadata.Value, Encoding.UTF8);
                }
            }
        }

        protected override void DeserializeInternal(BinaryReader reader) {
            Id = Guid.Parse(reader.ReadString(Encoding.UTF8));
            Name = reader.ReadString(Encoding.UTF8);
            IsDefault = reader.ReadBoolean();
            IsMember = reader.ReadBoolean();

            // Clearing first lets an existing instance be reused without keeping members from an
            // earlier read.
            Members.Clear();
            var memberCount = reader.ReadInt32();
            for (var i = 0; i < memberCount; i++) {
                var member = new UserInfo();
                member.Deserialize(reader);
                Members.Add(member);
            }

            if (ApiVersion.Major > 0 || ApiVersion.Minor >= 6)
                IsSilenced = reader.ReadBoolean();

            // Metadata is a count followed by key and value string pairs, present only from 1.1.
            // For example, a 1.0 body ends after the silenced flag.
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
        }
    }
}
