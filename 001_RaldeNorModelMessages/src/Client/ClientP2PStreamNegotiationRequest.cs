/*
 * Carries a peer-to-peer stream negotiation request as three UTF-8 strings: recipient, type and
 * connection info. Serialization writes these fields first and then hands the writer to the base
 * class. Deserialization reads them in the same order before the base, so the two methods must
 * stay in step.
 */
using System;
using System.Text;
using System.IO;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;
using RaldeNor.Model.Messages.Common;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientP2PStreamNegotiationRequest : ClientMessageBase
    {
        public string Recipient { get; set; }
        public string Type { get; set; }
        public string ConnectionInfo { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(Recipient, Encoding.UTF8, false);
            writer.Write(Type, Encoding.UTF8, false);
            writer.Write(ConnectionInfo, Encoding.UTF8, false);

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            Recipient = reader.ReadString(Encoding.UTF8, false);
            Type = reader.ReadString(Encoding.UTF8, false);
            ConnectionInfo = reader.ReadString(Encoding.UTF8, false);

            base.DeserializeInternal(reader);
        }

        public override void Validate()
        {
            // All three strings must be non-null and non-empty before the base checks run.
            if (string.IsNullOrEmpty(Recipient) || string.IsNullOrEmpty(Type) || string.IsNullOrEmpty(ConnectionInfo))
            {
                throw new ArgumentException($"Cannot send client chat message without valid channel name or payload.");
            }

            base.Validate();
        }
    }
}
