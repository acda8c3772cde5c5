/*
 * Unsubscribes from a set of event types for one subject, with the same wire layout as the
 * subscribe request: the flags as a 32-bit int, the subject as UTF-8, then the base fields.
 * Validation matches the subscribe request except for the subject test.
 */
using System;
using System.Text;
using System.IO;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;
using System.Linq;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientUnsubscribeEventRequest : ClientMessageBase
    {
        private readonly int _maxEventCount = 512;
        private readonly int _maxTargetLength = 256;
        public EventType EventTypes { get; set; }
        public string Subject { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write((int)EventTypes);
            writer.Write(Subject, Encoding.UTF8, false);
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            EventTypes = (EventType)reader.ReadInt32();
            Subject = reader.ReadString(Encoding.UTF8, false);

            base.DeserializeInternal(reader);
        }

        public override void Validate()
        {
            if(EventTypes == EventType.None)
            {
                throw new ArgumentException($"At least one event type must be provided");
            }

            // Pairs every set flag against the others. Any pair that AreSameTargetType rejects
            // throws, naming both flags. Because a flag is only checked against the others, a
            // single flag always passes this loop.
            foreach (var et1 in EventTypes.GetFlags())
            {
                if (EventTypes.GetFlags().Except(new[] { et1 }).FirstOrDefault(et => !et1.AreSameTargetType(et)) is var et2 && et2 != EventType.None)
                {
                    throw new ArgumentException($"Event Types {et1} and {et2} do not deal with same target type (users / channels). " +
                        $"The Target must only point to a single entity or group (by name), which is only valid for a single Event Type");
                }
            }

            // Only null or empty is rejected here, so a subject made only of spaces passes, unlike
            // the whitespace test in the subscribe request.
            if(string.IsNullOrEmpty(Subject))
            {
                throw new ArgumentException($"Target must not be empty");
            }

            if(Subject.Length > _maxTargetLength)
            {
                throw new ArgumentException($"A target value must not exceed {_maxTargetLength} characters");
            }

            base.Validate();
        }
    }
}
