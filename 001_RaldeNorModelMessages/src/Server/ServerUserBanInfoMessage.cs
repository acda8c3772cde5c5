/*
 * Pairs a channel name with a ban flag, written as a UTF-8 string and a Boolean followed by the
 * MessageBase fields; deserialization reads them back in the same order.
 */
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerUserBanInfoMessage : MessageBase
    {
        public string ChannelName { get; set; }
        public bool IsBanned { get; set; }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            ChannelName = reader.ReadString(Encoding.UTF8);
            IsBanned = reader.ReadBoolean();

            base.DeserializeInternal(reader);
        }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            // A null name is sent as an empty string.
            writer.Write(ChannelName ?? string.Empty, Encoding.UTF8);
            writer.Write(IsBanned);

            base.SerializeInternal(writer);
        }
    }
}
