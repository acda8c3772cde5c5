/*
 * Requests one page of a channel's history by channel name and an optional page key. The key is
 * exchanged only from API version 1.2 on, and it is placed after the name and before the base
 * fields.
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
    public class ClientChannelHistoryPagedRequest : ClientMessageBase
    {
        public string ChannelName { get; set; }
        public Guid? PageKey { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(ChannelName);
            if (ApiVersion >= new Version(1, 2))
            {
                // The slot has no null marker, so a missing key goes on the wire as Guid.Empty.
                writer.Write(PageKey ?? Guid.Empty);
            }
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            ChannelName = reader.ReadString();
            if (ApiVersion >= new Version(1, 2))
            {
                var pageKey = reader.ReadGuid();
                // Guid.Empty is mapped back to null, so a null key round-trips as null and an
                // explicit Guid.Empty key is read as null.
                if (pageKey != Guid.Empty)
                {
                    PageKey = pageKey;
                }
            }
            base.DeserializeInternal(reader);
        }
    }
}
