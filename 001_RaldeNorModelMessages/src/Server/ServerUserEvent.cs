/*
 * Pairs an EventType with the affected user's info, written through the enum extension and
 * UserInfo's own serializer and followed by the MessageBase fields.
 */
using System.IO;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerUserEvent : MessageBase
    {
        public EventType EventType { get; set; }
        public UserInfo UserInfo { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(EventType);
            UserInfo.Serialize(writer);

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            EventType = reader.ReadEnum<EventType>();
            // A new UserInfo is created on each read and fills itself from the stream.
            UserInfo = new UserInfo();
            UserInfo.Deserialize(reader);

            base.DeserializeInternal(reader);
        }
    }
}
