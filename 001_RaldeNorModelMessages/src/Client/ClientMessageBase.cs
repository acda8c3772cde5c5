/*
 * Serves as the base for client messages and adds a message id and an acknowledgement flag before
 * handing on to MessageBase. Subclasses write their own fields before calling base, so these two
 * fields follow all subclass fields on the wire and are read in the same position.
 */
using System;
using System.IO;
using RaldeNor.Extensions;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages.Client
{
    /// <summary>
    /// Client Gateway message base class (handles serialization & deserialization).
    /// </summary>
    public class ClientMessageBase : MessageBase
    {
        /// <summary>
        /// Each instance gets a fresh id, and deserialization replaces it only when the version
        /// carries one.
        /// </summary>
        public Guid MessageId { get; set; } = Guid.NewGuid();
        public bool IsAckRequested { get; set; } = true;


        protected override void SerializeInternal(BinaryWriter writer)
        {
            // Before version 0.4 neither field is sent, so a reader keeps its fresh Guid and
            // IsAckRequested stays true.
            if (ApiVersion >= new Version(0, 4))
            {
                writer.Write(MessageId);
                writer.Write(IsAckRequested);
            }

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            if (ApiVersion >= new Version(0, 4))
            {
                MessageId = reader.ReadGuid();
                IsAckRequested = reader.ReadBoolean();
            }

            base.DeserializeInternal(reader);
        }
    }
}
