/*
 * Reports the outcome of leaving a channel as a success flag, a reason and a channel name,
 * followed by the MessageBase fields in the same order on both sides.
 */
using System.IO;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerLeaveChannelResponse : MessageBase
    {
        public bool Success { get; set; }
        public string Reason { get; set; }
        public string ChannelName { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(Success);
            // A null Reason is sent as an empty string, so readers get "" rather than null.
            writer.Write(Reason ?? "");
            writer.Write(ChannelName);

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            Success = reader.ReadBoolean();
            Reason = reader.ReadString();
            ChannelName = reader.ReadString();

            base.DeserializeInternal(reader);
        }
    }
}
