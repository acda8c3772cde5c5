/*
 * Describes one subscription as a subject, an optional group moniker and an event type, written in
 * that order ahead of the MessageBase fields and read back the same way.
 */
using System.IO;
using System.Text;
using RaldeNor.Extensions;
using RaldeNor.Model.CustomTypes;
using RaldeNor.Model.Enums;

namespace RaldeNor.Model.Messages.Common
{
    public class SubscriptionSubject : MessageBase
    {
        public string Subject { get; set; }
        public string GroupMoniker { get; set; }
        public EventType EventType { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(Subject, Encoding.UTF8, false);
            // A null moniker is sent as an empty string, and the reader maps an empty string back
            // to null, so both null and empty round-trip as null.
            writer.Write(GroupMoniker ?? string.Empty, Encoding.UTF8, false);
            writer.Write(EventType);
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            Subject = reader.ReadString(Encoding.UTF8, false);
            var groupMoniker = reader.ReadString(Encoding.UTF8, false);
            GroupMoniker = string.IsNullOrEmpty(groupMoniker) ? null : groupMoniker;
            EventType = reader.ReadEnum<EventType>();
            base.DeserializeInternal(reader);
        }

    }
}
