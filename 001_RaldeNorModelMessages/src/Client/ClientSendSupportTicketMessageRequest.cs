/*
 * Sends a message on a support ticket, serialized as the ticket id then the message text, both
 * UTF-8, ahead of the base fields and read back in that order.
 */
using System.IO;
using System;
using RaldeNor.Extensions;
using System.Text;
using RaldeNor.Model.CustomTypes;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientSendSupportTicketMessageRequest : ClientMessageBase
    {
        public string SupportTicketId { get; set; }
        public string Message { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(SupportTicketId, Encoding.UTF8, false);
            writer.Write(Message, Encoding.UTF8, false);

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            SupportTicketId = reader.ReadString(Encoding.UTF8, false);
            Message = reader.ReadString(Encoding.UTF8, false);

            base.DeserializeInternal(reader);
        }

        /// <summary>
        /// A null or empty ticket id or message throws ArgumentNullException, with the ticket id
        /// checked first. The base checks run only when both pass.
        /// </summary>
        public override void Validate()
        {
            if (string.IsNullOrEmpty(SupportTicketId))
            {
                throw new ArgumentNullException("Parameter \'SupportTicketId\' cannot be empty");
            }

            if (string.IsNullOrEmpty(Message))
            {
                throw new ArgumentNullException("Parameter \'Message\' cannot be empty");
            }

            base.Validate();
        }
    }
}
