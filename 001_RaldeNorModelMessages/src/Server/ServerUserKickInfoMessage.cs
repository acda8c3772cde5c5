/*
 * Carries a single channel name as a UTF-8 string, followed by the MessageBase fields in the same
 * order on both sides.
 */
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerUserKickInfoMessage : MessageBase
    {
        public string ChannelName { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            // A null ChannelName is sent as an empty string.
            writer.Write(ChannelName ?? string.Empty, Encoding.UTF8);

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            ChannelName = reader.ReadString(Encoding.UTF8);

            base.DeserializeInternal(reader);
        }
    }
}
