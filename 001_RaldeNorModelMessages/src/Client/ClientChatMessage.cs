/*
 * Carries a chat message for a channel. The channel name and UTF-8 content are always sent,
 * followed by extras that depend on the version. Versions before 0.4 carry an empty Guid slot that
 * the reader skips. From 1.7 on, a count-prefixed list of key/value metadata follows, and then an
 * optional scheduled send time. Reading mirrors writing step for step under the same ApiVersion,
 * and the base fields come last. Validate requires a channel and content and caps the content
 * length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;
using RaldeNor.Model.Messages.Common;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientChatMessage : ClientMessageBase
    {
        /// <summary>
        /// The maximum content length, measured by string.Length in UTF-16 code units and checked
        /// in Validate.
        /// </summary>
        private readonly int _messageMaxLength = 16384;

        public string ChannelName { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// This list has a getter only, so callers add entries instead of replacing it, and
        /// DeserializeInternal appends to it without clearing.
        /// </summary>
        public List<MetadataEntry> Metadata { get; } = new List<MetadataEntry>();
        public DateTime? ScheduleSendAt { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(ChannelName, Encoding.UTF8, false);
            writer.Write(Content, Encoding.UTF8, false);
            // The pre-0.4 layout has an extra Guid slot here; it is always written as Guid.Empty
            // and discarded on read.
            if (ApiVersion.Major == 0 && ApiVersion.Minor < 4)
            {
                writer.Write(Guid.Empty);
            }
            if (ApiVersion >= new Version(1, 7))
            {
                writer.Write(Metadata.Count);
                foreach (var metadataEntry in Metadata)
                {
                    writer.Write(metadataEntry.Key, Encoding.UTF8, false);
                    writer.Write(metadataEntry.Value, Encoding.UTF8, false);
                }

                // A bool flag precedes the time so the reader knows whether a DateTime follows;
                // with no schedule, only false is written.
                if (ScheduleSendAt.HasValue)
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
            ChannelName = reader.ReadString(Encoding.UTF8, false);
            Content = reader.ReadString(Encoding.UTF8, false);
            if (ApiVersion.Major == 0 && ApiVersion.Minor < 4)
            {
                reader.ReadGuid();
            }
            if (ApiVersion >= new Version(1, 7))
            {
                var metadataCount = reader.ReadInt32();
                for (var i = 0; i < metadataCount; i++)
                {
                    // Object initializers run in textual order, so Key is read before Value, which
                    // matches the write order.
                    Metadata.Add(new MetadataEntry() { Key = reader.ReadString(Encoding.UTF8, false), Value = reader.ReadString(Encoding.UTF8, false) });
                }

                var hasScheduledTime = reader.ReadBoolean();
                // A DateTime is read only when the flag is true; otherwise ScheduleSendAt keeps
                // its current value.
                if (hasScheduledTime)
                {
                    ScheduleSendAt = reader.ReadDateTime();
                }
            }
            base.DeserializeInternal(reader);
        }

        public override void Validate()
        {
            if (String.IsNullOrEmpty(ChannelName) || String.IsNullOrEmpty(Content))
            {
                throw new ArgumentException("Cannot send client chat message without valid channel name or payload.");
            }

            // This is reached only after the null/empty check, so Content is non-null here: 16384
            // characters pass and 16385 fail.
            if (Content.Length > _messageMaxLength)
            {
                throw new ArgumentException("Cannot send client chat message with payload larger than 16 384 characters");
            }
            base.Validate();
        }
    }
}
