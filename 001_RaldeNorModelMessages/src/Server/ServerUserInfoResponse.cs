/*
 * Describes one user according to the API version: names, metadata key-value pairs, last-seen time
 * and online flag, each present only from the version its gate names. Before 1.7 the payload
 * starts with Success and Reason. From 1.7 those are dropped and an online flag is added at the
 * end. The base response header always follows the payload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RaldeNor.Extensions;
using RaldeNor.Model.CustomTypes;
using RaldeNor.Model.Messages.Common;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerUserInfoResponse : ServerResponseMessageBase
    {
        public string Reason { get; set; }
        public string Username { get; set; }
        public string UserDisplayId { get; set; }
        private readonly List<MetadataEntry> _metadata = new List<MetadataEntry>();
        /// <summary>
        /// Defaults to the current UTC time, which is kept when the version is below 0.10 and no
        /// time is read.
        /// </summary>
        public DateTime LastSeen { get; set; } = DateTime.UtcNow;

        public List<MetadataEntry> Metadata => _metadata;

        public bool IsOnline { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            // Success is the base class property, so when ApiVersion is at least 1.5 but below 1.7
            // it is also sent in the base header, whose value is read last and wins.
            if (ApiVersion < new Version(1, 7))
            {
                writer.Write(Success);
                writer.Write(Reason ?? string.Empty, Encoding.UTF8);
            }

            writer.Write(Username ?? string.Empty, Encoding.UTF8);
            writer.Write(UserDisplayId ?? string.Empty, Encoding.UTF8);

            if (ApiVersion >= new Version(0, 8))
            {
                // The list goes out as an Int32 count, then a key and a value string for each
                // entry.
                writer.Write(Metadata.Count);
                foreach (var metadata in Metadata)
                {
                    writer.Write(metadata.Key, Encoding.UTF8);
                    writer.Write(metadata.Value, Encoding.UTF8);
                }
            }

            if (ApiVersion >= new Version(0, 10))
            {
                writer.Write(LastSeen);
            }

            if (ApiVersion >= new Version(1, 7))
            {
                writer.Write(IsOnline);
            }

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            if (ApiVersion < new Version(1, 7))
            {
                Success = reader.ReadBoolean();
                Reason = reader.ReadString(Encoding.UTF8);
            }

            Username = reader.ReadString(Encoding.UTF8);
            UserDisplayId = reader.ReadString(Encoding.UTF8);

            if (ApiVersion >= new Version(0, 8))
            {
                var metadataCount = reader.ReadInt32();
                for (var i = 0; i < metadataCount; i++)
                {
                    // Entries are appended to Metadata; the initializer reads Key before Value,
                    // matching the write order.
                    Metadata.Add(new MetadataEntry
                    {
                        Key = reader.ReadString(Encoding.UTF8),
                        Value = reader.ReadString(Encoding.UTF8)
                    });
                }
            }

            if (ApiVersion >= new Version(0, 10))
            {
                LastSeen = reader.ReadDateTime();
            }

            if (ApiVersion >= new Version(1, 7))
            {
                IsOnline = reader.ReadBoolean();
            }

            base.DeserializeInternal(reader);
        }
    }
}
