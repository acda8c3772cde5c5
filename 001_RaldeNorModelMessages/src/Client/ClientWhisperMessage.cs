/*
 * Sends a whisper to a recipient. The payload is recipient and content as UTF-8, then a count and
 * key/value metadata pairs from API 1.3, then a flag and an optional scheduled send time from 1.7,
 * then the base fields. Deserialization mirrors each version gate. Validate checks the recipient,
 * the content length and, for 1.3 and later, each metadata entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;
using RaldeNor.Model.CustomTypes;
using RaldeNor.Model.Messages.Common;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientWhisperMessage : ClientMessageBase
    {
        private int _messageMaxLength = 1024;
        private List<MetadataEntry> _metadata = new List<MetadataEntry>();

        public string Recipient { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// Exposed without a setter, so callers add entries to the existing list, and
        /// deserialization appends to it.
        /// </summary>
        public List<MetadataEntry> Metadata => _metadata;

        public DateTime? ScheduleSendAt { get; set; } = null;

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(Recipient, Encoding.UTF8, false);
            writer.Write(Content, Encoding.UTF8, false);

            // Metadata is not written for peers older than 1.3, so entries set on such a message
            // never leave the client.
            if (ApiVersion >= new Version(1, 3))
            {
                writer.Write(Metadata.Count);
                foreach (MetadataEntry entry in Metadata)
                {
                    writer.Write(entry.Key, Encoding.UTF8, false);
                    writer.Write(entry.Value, Encoding.UTF8, false);
                }
            }

            // A boolean presence flag comes before the time so the reader knows whether a DateTime
            // follows. A null schedule costs one byte.
            if(ApiVersion >= new Version(1, 7))
            {
                if(ScheduleSendAt != null)
                {
                    writer.Write(true);
                    writer.Write(ScheduleSendAt.Value);
                }
                else
                {
                    writer.Write(false);
                }
            }

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            Recipient = reader.ReadString(Encoding.UTF8, false);
            Content = reader.ReadString(Encoding.UTF8, false);

            if (ApiVersion >= new Version(1, 3))
            {
                // The count read here drives the loop directly; with a count of 2 the reader
                // consumes four strings, key then value for each entry.
                var numberOfEntries = reader.ReadInt32();
                for (var i = 0; i < numberOfEntries; ++i)
                {
                    Metadata.Add(
                        new MetadataEntry
                        {
                            Key = reader.ReadString(Encoding.UTF8, false),
                            Value = reader.ReadString(Encoding.UTF8, false),
                        });
                }
            }

            if (ApiVersion >= new Version(1, 7))
            {
                if(reader.ReadBoolean())
                {
                    // Without the flag, ScheduleSendAt keeps its prior value, which is null on a
                    // new instance.
                    ScheduleSendAt = reader.ReadDateTime();
                }
            }

            base.DeserializeInternal(reader);
        }

        public override void Validate()
        {
            if(string.IsNullOrEmpty(Recipient))
            {
                throw new ArgumentException($"Cannot send client whisper message without valid recipient");
            }

            if(string.IsNullOrEmpty(Content))
            {
                throw new ArgumentException($"Cannot send client whisper message without valid payload");
            }

            // The limit applies to string Length; content of 1025 characters throws.
            if(Content.Length > _messageMaxLength)
            {
                throw new ArgumentException($"Cannot send client chat message with payload larger than 1024 characters");
            }

            // Metadata is only validated when it would be sent, so below 1.3 any entries are
            // ignored by both Validate and serialization. Each key must be 1 to 128 characters,
            // and each value must be non-null with at most 1024.
            if(ApiVersion >= new Version(1, 3))
            {
                if (Metadata == null)
                {
                    throw new ArgumentException("Invalid payload. Metadata cannot be null, only empty (default)");
                }

                foreach (var metadataEntry in Metadata)
                {
                    if (string.IsNullOrEmpty(metadataEntry.Key))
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
            }

            base.Validate();
        }
    }
}
