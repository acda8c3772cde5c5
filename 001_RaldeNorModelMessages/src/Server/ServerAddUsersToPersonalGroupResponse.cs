/*
 * Reports how many users were added to a personal group. The count precedes the base response
 * fields and is present only from API version 1.6.
 */
using System.IO;
using RaldeNor.Model.CustomTypes;
using RaldeNor.Model.Messages.Common;

namespace RaldeNor.Model.Messages.Server {
    public class ServerAddUsersToPersonalGroupResponse : ServerResponseMessageBase {
        public int UsersAdded { get; set; }

        protected override void SerializeInternal(BinaryWriter writer) {
            // Below 1.6 neither side touches the count, so UsersAdded stays 0 after a read.
            if (ApiVersion >= new Version(1, 6))
                writer.Write(UsersAdded);

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader) {
            if (ApiVersion >= new Version(1, 6))
                UsersAdded = reader.ReadInt32();

            base.DeserializeInternal(reader);
        }
    }
}
