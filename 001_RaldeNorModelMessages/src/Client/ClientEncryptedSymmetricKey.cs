/*
 * Carries an encrypted symmetric key and IV as raw byte arrays ahead of the base fields.
 */
using System.IO;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientEncryptedSymmetricKey : ClientMessageBase
    {
        public byte[] EncryptedSymmetricKey { get; set; }
        public byte[] EncryptedSymmetricIV { get; set; }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            // The writer emits the arrays without a length prefix, so the reader takes exactly 256
            // bytes for each; an array of any other length shifts every later field.
            EncryptedSymmetricKey = reader.ReadBytes(256);
            EncryptedSymmetricIV = reader.ReadBytes(256);
            base.DeserializeInternal(reader);
        }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(EncryptedSymmetricKey);
            writer.Write(EncryptedSymmetricIV);
            base.SerializeInternal(writer);
        }
    }
}
