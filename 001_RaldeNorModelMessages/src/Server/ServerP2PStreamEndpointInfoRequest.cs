/*
 * Relays the sending user's info, the Candidate and SdpMid strings in UTF-8 and an Int32 index,
 * then the MessageBase fields, in the same order for writing and reading.
 */
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerP2PStreamEndpointInfoRequest : MessageBase
    {
        public UserInfo FromUser { get; set; }
        public string Candidate { get; set; }
        public string SdpMid { get; set; }
        public int? SdpMLineIndex { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            FromUser.Serialize(writer);
            writer.Write(Candidate, Encoding.UTF8);
            writer.Write(SdpMid, Encoding.UTF8);
            // A null SdpMLineIndex goes out as 0, and reading always assigns a value, so null
            // comes back as 0.
            writer.Write(SdpMLineIndex.GetValueOrDefault());

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            FromUser = new UserInfo();
            FromUser.Deserialize(reader);
            Candidate = reader.ReadString(Encoding.UTF8);
            SdpMid = reader.ReadString(Encoding.UTF8);
            SdpMLineIndex = reader.ReadInt32();

            base.DeserializeInternal(reader);
        }
    }
}
