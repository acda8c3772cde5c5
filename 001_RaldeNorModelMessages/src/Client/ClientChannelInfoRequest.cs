/*
 * Requests info about a named channel together with a non-negative page number. Page is exchanged
 * only for API versions above 0.5, and the same test guards both serialize and deserialize so the
 * streams stay aligned. Validate rejects an empty name or a negative page.
 */
using System;
using System.IO;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Client
{
    /// <summary>
    /// Retrieving channel info from master server.
    /// </summary>
    public class ClientChannelInfoRequest : ClientMessageBase
    {
        public string ChannelName { get; set; }
        public int Page { get; set; } = 0;

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(ChannelName);

            // Version 0.5 omits Page, and the receiver keeps its default of 0. Version 0.6 and any
            // 1.x version write it as an Int32.
            if (ApiVersion.Major > 0 || ApiVersion.Minor > 5)
            {
                writer.Write(Page);
            }
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            ChannelName = reader.ReadString();

            if (ApiVersion.Major > 0 || ApiVersion.Minor > 5)
            {
                Page = reader.ReadInt32();
            }

            base.DeserializeInternal(reader);
        }

        public override void Validate()
        {
            if (string.IsNullOrEmpty(ChannelName))
            {
                throw new ArgumentException("Invalid channel name. Channel name cannot be empty.");
            }
            // Zero is allowed, so the first page is 0.
            if (Page < 0)
            {
                throw new ArgumentException("Invalid page. It cannot be negative.");
            }
            base.Validate();
        }

    }
}
