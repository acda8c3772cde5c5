/*
 * Requests to leave a channel by name. The name is written as a length-prefixed string before the
 * base fields and read back first.
 */
using System.IO;

namespace RaldeNor.Model.Messages.Client
{
    /// <summary>
    /// Request for channel leaving.
    /// </summary>
    public class ClientLeaveChannelRequest : ClientMessageBase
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
    }
}
