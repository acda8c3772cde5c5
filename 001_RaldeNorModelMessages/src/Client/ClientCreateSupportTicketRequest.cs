/*
 * Opens a support ticket with a topic and a message. Both are written as UTF-8 strings ahead of
 * the base fields and read back in the same order.
 */
using System;
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientCreateSupportTicketRequest : ClientMessageBase
    {
        public string Topic { get; set; }
        public string Message { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(Topic, Encoding.UTF8, false);
            writer.Write(Message, Encoding.UTF8, false);
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            Topic = reader.ReadString(Encoding.UTF8, false);
            Message = reader.ReadString(Encoding.UTF8, false);
            base.DeserializeInternal(reader);
        }

        public override void Validate()
        {
            // The check fails only when both are empty: a topic without a message, or a message
            // without a topic, passes Validate.
            if (string.IsNullOrEmpty(Topic) && string.IsNullOrEmpty(Message))
            {
                throw new ArgumentNullException("At least one of parameters 'Topic' & 'Message' must be defined");
            }
            base.Validate();
        }
    }

}
