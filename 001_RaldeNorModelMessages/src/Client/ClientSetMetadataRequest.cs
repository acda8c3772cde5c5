/*
 * Sets key/value metadata, optionally scoped to a channel. The payload is an entry count, then
 * each key and value as UTF-8 strings, then the channel name only when ApiVersion is above 1.0.0,
 * then the base fields. Serialization validates first, so an invalid list never reaches the
 * writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;
using RaldeNor.Model.Messages.Common;
using RaldeNor.Model.CustomTypes;
using System.Text;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientSetMetadataRequest : ClientMessageBase
    {
        public List<MetadataEntry> Metadata { get; set; } = new List<MetadataEntry>();
        public string ChannelName { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            // Validate runs before any bytes are written, so an exception leaves the writer
            // untouched by this message.
            Validate();

            writer.Write(Metadata.Count);
            foreach (MetadataEntry entry in Metadata)
            {
                writer.Write(entry.Key, Encoding.UTF8, false);
                writer.Write(entry.Value, Encoding.UTF8, false);
            }

            // For a peer at exactly 1.0.0 the channel name is omitted entirely. A null name is
            // sent as an empty string, so the reader always finds a string here.
            if (ApiVersion > new Version(1, 0, 0))
            {
                writer.Write(ChannelName ?? string.Empty, Encoding.UTF8, false);
            }

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            // Entries are appended to the current list, which starts empty from its initializer,
            // so a freshly constructed message ends up with exactly the entries read.
            var numberOfEntries = reader.ReadInt32();
            for(var i = 0; i < numberOfEntries; ++i)
            {
                Metadata.Add(
                    new MetadataEntry
                    {
                        Key = reader.ReadString(Encoding.UTF8, false),
                        Value = reader.ReadString(Encoding.UTF8, false),
                    });
            }

            if (ApiVersion > new Version(1, 0, 0))
            {
                ChannelName = reader.ReadString(Encoding.UTF8, false);
            }

            base.DeserializeInternal(reader);
        }

        public override void Validate()
        {
            if (Metadata == null)
            {
                throw new ArgumentException("Invalid payload. Metadata cannot be null");
            }

            if (ChannelName?.Length > 128)
            {
                throw new ArgumentException("Invalid payload. ChannelName is too long (max length 128 characters)");
            }

            // Each entry needs a non-empty key of at most 128 characters and a non-null value of
            // at most 1024. An empty value string is allowed.
            foreach (var metadataEntry in Metadata)
            {
                if(string.IsNullOrEmpty(metadataEntry.Key))
                {
                    throw new ArgumentException("Invalid payload. Metadata cannot have an empty key");
                }

                if (metadataEntry.Key.Length > 128)
                {
                    throw new ArgumentException("Invalid payload. Metadata key cannot be longer than 128 characters");
                }

                if (metadataEntry.Value == null)
                {
                    throw new ArgumentException("Invalid payload. Metadata value cannot be null");
                }

                if (metadataEntry.Value.Length > 1024)
                {
                    throw new ArgumentException("Invalid payload. Metadata value cannot be longer than 1024 characters");
                }
            }

            base.Validate();
        }
    }
}
