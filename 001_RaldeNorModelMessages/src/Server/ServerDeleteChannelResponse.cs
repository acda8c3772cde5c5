/*
 * Reports whether a channel was deleted: a success flag, then a reason string with null written as
 * empty, then the base body.
 */
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server {
    public class ServerDeleteChannelResponse : MessageBase {
        public bool Success { get; set; }
        public string FailureReason { get; set; }

        protected override void SerializeInternal(BinaryWriter writer) {
            writer.Write(Success);
            writer.Write(FailureReason ?? "", Encoding.UTF8);
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader) {
            Success = reader.ReadBoolean();
            // The reason reads back as an empty string, not null, when none was given.
            FailureReason = reader.ReadString(Encoding.UTF8);
            base.DeserializeInternal(reader);
        }
    }
}
