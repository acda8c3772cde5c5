/*
 * Carries a public key as an XML string, written and read ahead of the MessageBase fields so that
 * both sides keep the same order.
 */
using System.IO;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerHello : MessageBase
    {
        public string PublicKeyXml { get; set; }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            PublicKeyXml = reader.ReadString();

            base.DeserializeInternal(reader);
        }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(PublicKeyXml);

            base.SerializeInternal(writer);
        }
    }
}
