/*
 * Reports the outcome of creating a support ticket: the success flag first, then the ticket id and
 * failure reason, then the base body.
 */
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server {
    public class ServerCreateSupportTicketResponse : MessageBase {
        public string SupportTicketId { get; set; }
        public bool Success { get; set; }
        public string FailureReason { get; set; }

        protected override void SerializeInternal(BinaryWriter writer) {
            writer.Write(Success);
            // A failed request has no ticket id; like FailureReason, null is written as empty.
            writer.Write(SupportTicketId ?? "", Encoding.UTF8);
            writer.Write(FailureReason ?? "", Encoding.UTF8);
            base.SerializeInternal(writer);
        }
        protected override void DeserializeInternal(BinaryReader reader) {
            // Fields are read in write order: flag, ticket id, reason. Unlike
            // ServerGetSupportTicketResponse, the id comes before the reason here.
            Success = reader.ReadBoolean();
            SupportTicketId = reader.ReadString(Encoding.UTF8);
            FailureReason = reader.ReadString(Encoding.UTF8);
            base.DeserializeInternal(reader);
        }
    }
}
