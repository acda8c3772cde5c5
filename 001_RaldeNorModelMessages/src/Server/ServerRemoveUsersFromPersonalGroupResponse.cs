/*
 * Reports how many relationships and event subscriptions were deleted, but only when ApiVersion is
 * at least 1.6. Older versions carry just the ServerResponseMessageBase header, and both counts
 * stay 0 on read.
 */
using System.IO;
using RaldeNor.Model.CustomTypes;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerRemoveUsersFromPersonalGroupResponse : ServerResponseMessageBase
    {
        public int RelationshipsDeleted { get; set; }
        public int EventSubscriptionsDeleted { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            // Version here is the RaldeNor.Model.CustomTypes type, as System is not imported.
            if (ApiVersion >= new Version(1, 6))
            {
                writer.Write(RelationshipsDeleted);
                writer.Write(EventSubscriptionsDeleted);
            }

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            if (ApiVersion >= new Version(1, 6))
            {
                RelationshipsDeleted = reader.ReadInt32();
                EventSubscriptionsDeleted = reader.ReadInt32();
            }

            base.DeserializeInternal(reader);
        }
    }
}
