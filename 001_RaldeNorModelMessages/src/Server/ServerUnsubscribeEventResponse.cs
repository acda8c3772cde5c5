/*
 * Answers an event unsubscription with a UTF-8 Reason, followed by the ServerResponseMessageBase
 * header and its own success flag.
 */
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerUnsubscribeEventResponse : ServerResponseMessageBase
    {
        public string Reason { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            // A null Reason is written as an empty string.
            writer.Write(Reason ?? "", Encoding.UTF8);

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            Reason = reader.ReadString(Encoding.UTF8);

            base.DeserializeInternal(reader);
        }
    }
}
