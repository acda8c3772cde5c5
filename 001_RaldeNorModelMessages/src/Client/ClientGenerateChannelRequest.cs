/*
 * Requests a new channel with an expiration time and, from API version 1.3 on, an auto-join flag.
 * Subclasses write their own fields before these.
 */
using System;
using System.IO;
using RaldeNor.Extensions;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages.Client
{
    /// <summary>
    /// Generates new channel reqeust.
    /// </summary>
    public class ClientGenerateChannelRequest : ClientMessageBase
    {
        /// <summary>
        /// This default is parsed once per instance, and the result has DateTimeKind.Unspecified.
        /// </summary>
        public DateTime ChannelExpiration { get; set; } = DateTime.Parse("2050-01-01");
        public bool AutoJoinChannel { get; set; } = true;

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(ChannelExpiration);
            // Below version 1.3 the flag is not sent, and a reader keeps its default of true.
            if (ApiVersion >= new Version(1, 3))
            {
                writer.Write(AutoJoinChannel);
            }
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            ChannelExpiration = reader.ReadDateTime();
            if (ApiVersion >= new Version(1, 3))
            {
                AutoJoinChannel = reader.ReadBoolean();
            }
            base.DeserializeInternal(reader);
        }
    }
}
