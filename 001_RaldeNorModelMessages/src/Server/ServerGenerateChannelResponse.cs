/*
 * Reports a channel creation: a success flag and reason, then a nested ChannelInfo only on
 * success.
 */
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server {
    public class ServerGenerateChannelResponse : MessageBase {
        public bool Success { get; set; }
        public string FailureReason { get; set; }
        public ChannelInfo ChannelInfo { get; set; }

        protected override void SerializeInternal(BinaryWriter writer) {
            writer.Write(Success);
            writer.Write(FailureReason ?? "", Encoding.UTF8);
            // The channel record is on the wire only when Success is true. The reader branches on
            // the flag it has just read, so a failed response leaves ChannelInfo unset.
            if (Success)
                ChannelInfo.Serialize(writer);
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader) {
            Success = reader.ReadBoolean();
            FailureReason = reader.ReadString(Encoding.UTF8);
            if (Success) {
                ChannelInfo = new ChannelInfo();
                ChannelInfo.Deserialize(reader);
            }
            base.DeserializeInternal(reader);
        }
    }
}
