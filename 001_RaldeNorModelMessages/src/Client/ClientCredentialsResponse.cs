/*
 * Carries an application id and secret as two strings, written before the base fields and read
 * back in the same order.
 */
using System;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientCredentialsResponse : ClientMessageBase
    {
        public string ApplicationId { get; set; }
        public string ApplicationSecret { get; set; }

        /// <summary>
        /// Plain BinaryReader.ReadString pairs with the plain BinaryWriter.Write(string) calls in
        /// SerializeInternal.
        /// </summary>
        protected override void DeserializeInternal(System.IO.BinaryReader reader)
        {
            ApplicationId= reader.ReadString();
            ApplicationSecret = reader.ReadString();
            base.DeserializeInternal(reader);
        }

        protected override void SerializeInternal(System.IO.BinaryWriter writer)
        {
            writer.Write(ApplicationId);
            writer.Write(ApplicationSecret);
            base.SerializeInternal(writer);
        }
    }
}
