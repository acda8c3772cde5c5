/*
 * Extends the channel-generation request with a channel name. The name is written before the
 * inherited expiration and auto-join fields and is read back first.
 */
using System;
using System.IO;

namespace RaldeNor.Model.Messages.Client
{
    /// <summary>
    /// Generates new named channel request.
    /// </summary>
    public class ClientGenerateNamedChannelRequest : ClientGenerateChannelRequest
    {
        public string ChannelName { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(ChannelName);
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            ChannelName = reader.ReadString();
            base.DeserializeInternal(reader);
        }

        /// <summary>
        /// A null or empty name throws; any non-empty name is accepted, because this method sets no
        /// length limit.
        /// </summary>
        public override void Validate()
        {
            if (string.IsNullOrEmpty(ChannelName))
            {
                throw new ArgumentException("ChannelName parameter must be set in ClientGenerateNamedChannelRequest message.");
            }
        }
    }
}
