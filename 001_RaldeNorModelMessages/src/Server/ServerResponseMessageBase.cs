/*
 * Holds the shared header for responses: the id of the answered message, a success flag and a
 * failure reason, exchanged only from API version 1.5 on. Derived types handle their payload first
 * and call this last, so the header trails the payload.
 */
using System;
using System.IO;
using System.Text;
using RaldeNor.Extensions;
using RaldeNor.Model.CustomTypes;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerResponseMessageBase : MessageBase
    {
        public Guid ResponseToMessageId { get; set; } = Guid.NewGuid();

        public bool Success { get; set; } = true;
        public string FailureReason { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            if (ApiVersion >= new Version(1, 5))
            {
                writer.Write(ResponseToMessageId);
                writer.Write(Success);
                writer.Write(FailureReason ?? "", Encoding.UTF8);
            }

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            // Below 1.5 nothing is read, so ResponseToMessageId keeps its fresh random Guid and
            // Success stays true.
            if (ApiVersion >= new Version(1, 5))
            {
                ResponseToMessageId = reader.ReadGuid();
                Success = reader.ReadBoolean();
                FailureReason = reader.ReadString(Encoding.UTF8);
            }

            base.DeserializeInternal(reader);
        }
    }
}
