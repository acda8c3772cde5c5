/*
 * Describes a user as a nested record inside channel and chat messages. Fields are written in a
 * fixed order, and each later field is added only once ApiVersion reaches its gate: user type from
 * 0.6, metadata from 0.8, last-seen time from 0.10 and online flag from 1.7. For example, a 0.8
 * record carries the type and metadata but no LastSeen or IsOnline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RaldeNor.Extensions;
using RaldeNor.Model.CustomTypes;
using RaldeNor.Model.Enums;
using RaldeNor.Model.Messages;
using RaldeNor.Model.Messages.Common;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model {
    public class UserInfo : MessageBase {
        public Guid Id { set; private get; }
        public string Name { get; set; }
        public string DisplayId { get; set; }
        public UserType UserType { get; set; }
        public DateTime LastSeen { get; set; } = DateTime.UtcNow;

        private List<MetadataEntry> _metadata = new List<MetadataEntry>();
        public List<MetadataEntry> Metadata => _metadata;

        public bool IsOnline { get; set; }

        protected override void SerializeInternal(BinaryWriter writer) {
            // The id slot is filled with Guid.Empty, and the reader consumes one Guid at this
            // position.
            writer.Write(Guid.Empty);
            // Null names and display ids go out as the literal "UNKNOWN", so a null is never
            // written.
            writer.Write(Name ?? "UNKNOWN", Encoding.UTF8);
            writer.Write(DisplayId ?? "UNKNOWN", Encoding.UTF8);

            // The enum travels by name, not number. The reader uses Enum.Parse, which throws on a
            // name the enum lacks.
            if (ApiVersion >= new Version(0, 6))
                writer.Write(UserType.ToString(), Encoding.UTF8);

            if (ApiVersion >= new Version(0, 8)) {
                // Write metadata
                writer.Write(Metadata.Count);
                foreach (var metadata in Metadata) {
                    writer.Write(metadata.Key, Encoding.UTF8);
                    writer.Write(metadata.Value, Encoding.UTF8);
                }
            }

            if(ApiVersion >= new Version(0, 10))
                writer.Write(LastSeen);

            // The online flag exists only from 1.7, the default SupportedApiVersion.
            if(ApiVersion >= new Version(1,7))
                writer.Write(IsOnline);
        }

        protected override void DeserializeInternal(BinaryReader reader) {
            Id = reader.ReadGuid();
            Name = reader.ReadString(Encoding.UTF8);
            DisplayId = reader.ReadString(Encoding.UTF8);

            if (ApiVersion >= new Version(0, 6))
                UserType = (UserType)Enum.Parse(typeof(UserType), reader.ReadString(Encoding.UTF8));

            if (ApiVersion >= new Version(0, 8)) {
                // Read metadata
                var metadataCount = reader.ReadInt32();
                for (var i = 0; i < metadataCount; i++) {
                    Metadata.Add(new MetadataEntry() {
                        Key = reader.ReadString(Encoding.UTF8),
                        Value = reader.ReadString(Encoding.UTF8)
                    });
                }
            }

            if (ApiVersion >= new Version(0, 10))
                LastSeen = reader.ReadDateTime();

            if(ApiVersion >= new Version(1, 7))
                IsOnline = reader.ReadBoolean();
        }
    }
}
