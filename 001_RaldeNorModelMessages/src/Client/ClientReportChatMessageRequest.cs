/*
 * Reports a chat message, written as its Guid id followed by a UTF-8 description and then the base
 * fields. Deserialization reads the same order. Validate is not overridden here, so calling it
 * runs only the base checks.
 */
using System;
using System.Text;
using System.IO;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientReportChatMessageRequest : ClientMessageBase
    {
        public Guid ReportedMessageId { get; set; }
        public string ReportDescription { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(ReportedMessageId);
            writer.Write(ReportDescription, Encoding.UTF8, false);

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            ReportedMessageId = reader.ReadGuid();
            ReportDescription = reader.ReadString(Encoding.UTF8, false);

            base.DeserializeInternal(reader);
        }
    }
}
