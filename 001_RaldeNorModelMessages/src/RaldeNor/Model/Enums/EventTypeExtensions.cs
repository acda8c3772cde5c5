/*
 * Splits a flags EventType into the individual defined values set in it, skipping None unless
 * asked to include it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RaldeNor.Model.Enums
{
    public static class EventTypeExtensions
    {
        public static IEnumerable<EventType> GetFlags(this EventType input, bool includeUnknown = false)
        {
            foreach (EventType value in Enum.GetValues(input.GetType()))
            {
                // Composite values defined in the enum are also yielded when all their bits are
                // set, since HasFlag tests bit containment.
                if (includeUnknown || value != EventType.None)
                {
                    if (input.HasFlag(value))
                    {
                        yield return value;
                    }
                }
            }
        }
    }
}
