/*
 * Reports the outcome of joining a channel: a success flag, a UTF-8 reason and the channel's
 * details. From API version 0.6 on, it also says whether the user is silenced there. Reading
 * mirrors writing field for field.
 */
using System.IO;
using System.Text;
using RaldeNor.Extensions;
using RaldeNor.Model.CustomTypes;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerJoinChannelResponse : MessageBase
    {
        public bool Success { get; set; }
        public string Reason { get; set; }
        public ChannelInfo ChannelInfo { get; set; }
        public bool IsSilenced { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(Success);
            writer.Write(Reason ?? "", Encoding.UTF8);
            ChannelInfo.Serialize(writer);
            // Example: version 0.5 skips the flag, while 0.6 and 1.0 write it, since any major
            // version above 0 passes.
            if (ApiVersion.Major > 0 || ApiVersion.Minor >= 6)
            {
                writer.Write(IsSilenced);
            }
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            Success = reader.ReadBoolean();
            Reason = reader.ReadString(Encoding.UTF8);
            ChannelInfo = new ChannelInfo();
            ChannelInfo.Deserialize(reader);
            if (ApiVersion.Major > 0 || ApiVersion.Minor >= 6)
            {
                IsSilenced = reader.ReadBoolean();
            }
        }
    }
}
