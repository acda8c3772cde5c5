/*
 * Reports a support ticket lookup: success flag, failure reason and ticket id, then the base body.
 */
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server {
    public class ServerGetSupportTicketResponse : MessageBase {
        public bool Success { get; set; }
        public string FailureReason { get; set; }
        public string SupportTicketId { get; set; }

        protected override void SerializeInternal(BinaryWriter writer) {
            writer.Write(Success);
            writer.Write(FailureReason ?? string.Empty, Encoding.UTF8);
            // Null and empty ids both go out as an empty string, so the reader cannot tell them
            // apart.
            writer.Write(string.IsNullOrEmpty(SupportTicketId) ? string.Empty : SupportTicketId, Encoding.UTF8);
            base.SerializeInternal(writer);
        }
        protected override void DeserializeInternal(BinaryReader reader) {
            Success = reader.ReadBoolean();
            // Unlike ServerCreateSupportTicketResponse, the reason precedes the ticket id here.
            // Reading in any other order would swap the two strings.
            FailureReason = reader.ReadString(Encoding.UTF8);
            SupportTicketId = reader.ReadString(Encoding.UTF8);
            base.DeserializeInternal(reader);
        }
    }
}
