/*
 * Reports whether setting metadata worked, as a success flag and a UTF-8 reason read back in the
 * same order.
 */
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerSetMetadataResponse : MessageBase
    {
        public bool Success { get; set; }
        public string Reason { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(Success);
            // A null Reason is sent as an empty string.
            writer.Write(Reason ?? "", Encoding.UTF8);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            Success = reader.ReadBoolean();
            Reason = reader.ReadString(Encoding.UTF8);
        }
    }
}
