/*
 * Carries one support ticket message: its Guid, the ticket id, the sender's user info, the text
 * and the send time, then the MessageBase fields, in matching order for both directions.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerSupportTicketMessage : MessageBase
    {
        public Guid MessageId { get; set; }
        public string SupportTicketId { get; set; }
        public UserInfo FromUser { get; set; }
        public string Message { get; set; }
        public DateTime SentAt { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(MessageId);
            writer.Write(SupportTicketId, Encoding.UTF8);
            FromUser.Serialize(writer);
            writer.Write(Message, Encoding.UTF8);
            // The time travels as an invariant round-trip ("O") string, which keeps full precision
            // plus a trailing Z for UTC or an offset for local time.
            writer.Write(SentAt.ToString("O", CultureInfo.InvariantCulture), Encoding.UTF8);

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            MessageId = reader.ReadGuid();
            SupportTicketId = reader.ReadString(Encoding.UTF8);
            FromUser = new UserInfo();
            FromUser.Deserialize(reader);
            Message = reader.ReadString(Encoding.UTF8);
            // RoundtripKind restores the original DateTimeKind from that string instead of
            // converting to local time.
            SentAt = DateTime.Parse(reader.ReadString(Encoding.UTF8), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

            base.DeserializeInternal(reader);
        }
    }
}
