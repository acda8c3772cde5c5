/*
 * Requests a channel's history with a message limit and a cutoff time. Both fields are written and
 * read only from API version 0.8 on, after the channel name and before the base fields.
 */
using System;
using System.IO;
using RaldeNor.Extensions;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages.Client
{
    /// <summary>
    /// Retrieving channel history from master server.
    /// </summary>
    public class ClientChannelHistoryRequest : ClientMessageBase
    {
        public string ChannelName { get; set; }
        public int MaxMessages { get; set; } = 10;
        /// <summary>
        /// Defaults to one day after the moment the object is created, in UTC.
        /// </summary>
        public DateTime MessagesOlderThan { get; set; } = DateTime.UtcNow.AddDays(1);

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(ChannelName);

            // For version 0.7 neither field is written. For 0.8 or any 1.x version both are, which
            // matches the version test in DeserializeInternal.
            if (ApiVersion.Major > 0 || ApiVersion.Minor >= 8)
            {
                writer.Write(MaxMessages);
                writer.Write(MessagesOlderThan);
            }
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            ChannelName = reader.ReadString();
            if (ApiVersion >= new Version(0, 8))
            {
                MaxMessages = reader.ReadInt32();
                MessagesOlderThan = reader.ReadDateTime();
            }

            base.DeserializeInternal(reader);
        }
    }
}
