/*
 * Relays the sending user's info followed by the Type and ConnectionInfo strings in UTF-8, then
 * the MessageBase fields. Reading builds a new UserInfo and lets it consume its own bytes before
 * the two strings are read.
 */
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerP2PStreamNegotiationRequest : MessageBase
    {
        public UserInfo FromUser { get; set; }
        public string Type { get; set; }
        public string ConnectionInfo { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            FromUser.Serialize(writer);
            writer.Write(Type, Encoding.UTF8);
            writer.Write(ConnectionInfo, Encoding.UTF8);

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            FromUser = new UserInfo();
            FromUser.Deserialize(reader);
            Type = reader.ReadString(Encoding.UTF8);
            ConnectionInfo = reader.ReadString(Encoding.UTF8);

            base.DeserializeInternal(reader);
        }
    }
}
