/*
 * Sends the available channels and a display id: an Int32 channel count, each ChannelInfo's own
 * form, the UTF-8 DisplayId, then the MessageBase fields.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerWelcome : MessageBase
    {
        private readonly List<ChannelInfo> _availableChannels = new List<ChannelInfo>();
        public List<ChannelInfo> AvailableChannels => _availableChannels;

        public string DisplayId { get; set; }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            // Channels are appended to AvailableChannels, each built fresh and filled from the
            // stream; DisplayId is read only after every channel, matching the write order.
            var channelCount = reader.ReadInt32();
            for (var i = 0; i < channelCount; i++)
            {
                var channel = new ChannelInfo();
                channel.Deserialize(reader);
                AvailableChannels.Add(channel);
            }

            DisplayId = reader.ReadString(Encoding.UTF8);

            base.DeserializeInternal(reader);
        }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(AvailableChannels.Count);
            AvailableChannels.ForEach(channel => channel.Serialize(writer));
            writer.Write(DisplayId, Encoding.UTF8);

            base.SerializeInternal(writer);
        }
    }
}
