/*
 * Reports the outcome of a username change as a success flag and a reason. From API version 0.6
 * on, it adds the resulting Username and DisplayId. Reading mirrors writing.
 */
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerSetUsernameResponse : MessageBase
    {
        public bool Success { get; set; }
        public string Reason { get; set; }
        public string Username { get; set; }
        public string DisplayId { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(Success);
            writer.Write(Reason ?? "", Encoding.UTF8);
            // Same gate as on the read side: any major version above 0, or minor 6 and up under
            // major 0. Nulls go out as empty strings.
            if (ApiVersion.Major > 0 || ApiVersion.Minor >= 6)
            {
                writer.Write(Username ?? "", Encoding.UTF8);
                writer.Write(DisplayId ?? "", Encoding.UTF8);
            }
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            Success = reader.ReadBoolean();
            Reason = reader.ReadString(Encoding.UTF8);
            if (ApiVersion.Major > 0 || ApiVersion.Minor >= 6)
            {
                Username = reader.ReadString(Encoding.UTF8);
                DisplayId = reader.ReadString(Encoding.UTF8);
            }
        }
    }
}
