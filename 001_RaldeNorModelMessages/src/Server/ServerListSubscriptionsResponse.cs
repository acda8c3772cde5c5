/*
 * Lists subscription subjects as an Int32 count followed by each SubscriptionSubject's own
 * serialized form, then the ServerResponseMessageBase header. Each subject is built fresh and
 * fills itself from the reader.
 */
using System.Collections.Generic;
using System.IO;
using RaldeNor.Model.Messages.Common;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerListSubscriptionsResponse : ServerResponseMessageBase
    {
        private readonly List<SubscriptionSubject> _subjects = new List<SubscriptionSubject>();
        public List<SubscriptionSubject> Subjects => _subjects;

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(Subjects.Count);
            foreach (var subject in Subjects)
            {
                subject.Serialize(writer);
            }

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            // Old entries are dropped so that repeated deserialization into the same object does
            // not mix results; a count of zero or less yields an empty list.
            Subjects.Clear();
            var subjectCount = reader.ReadInt32();
            for (int i = 0; i < subjectCount; i++)
            {
                var subject = new SubscriptionSubject();
                subject.Deserialize(reader);
                Subjects.Add(subject);
            }

            base.DeserializeInternal(reader);
        }
    }
}
