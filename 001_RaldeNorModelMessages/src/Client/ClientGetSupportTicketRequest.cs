/*
 * Asks for one support ticket by its id, which is written as a UTF-8 string ahead of the base
 * fields and read back in the same order. Validate requires a non-empty id.
 */
using System;
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientGetSupportTicketRequest : ClientMessageBase
    {
        public string SupportTicketId { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(SupportTicketId, Encoding.UTF8, false);
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            SupportTicketId = reader.ReadString(Encoding.UTF8, false);
            base.DeserializeInternal(reader);
        }

        public override void Validate()
        {
            if (string.IsNullOrEmpty(SupportTicketId))
            {
                throw new ArgumentNullException("Parameter 'SupportTicketId' must be defined");
            }
            base.Validate();
        }
    }

}
