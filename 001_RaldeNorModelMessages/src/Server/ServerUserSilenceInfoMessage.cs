/*
 * Pairs a channel name with a silenced flag, written as a UTF-8 string and a Boolean followed by
 * the MessageBase fields; reading takes them back in that order.
 */
using System.IO;
using System.Text;
using RaldeNor.Extensions;
using RaldeNor.Model.CustomTypes;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerUserSilenceInfoMessage : MessageBase
    {
        public string ChannelName { get; set; }
        public bool IsSilenced { get; set; }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            ChannelName = reader.ReadString(Encoding.UTF8);
            IsSilenced = reader.ReadBoolean();

            base.DeserializeInternal(reader);
        }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            // A null name goes out as an empty string.
            writer.Write(ChannelName ?? string.Empty, Encoding.UTF8);
            writer.Write(IsSilenced);

            base.SerializeInternal(writer);
        }
    }
}
