/*
 * Splits event types into two groups, the four user-related values and everything else, and
 * reports whether two values fall in the same group. Any two user events match, and any two
 * non-user events match, even when they differ. For example, UsernameUpdated with
 * UserStatusUpdated gives true.
 */
using RaldeNor.Model.Enums;


namespace RaldeNor.Extensions
{
    public static class EventTypesExtensions
    {
        public static bool AreSameTargetType(this EventType self, EventType other)
        {
            switch (self)
            {
                case EventType.UserMetadataUpdated:
                case EventType.UserStatusUpdated:
                case EventType.PersonalGroupMembershipUpdated:
                case EventType.UsernameUpdated:
                    if(other == EventType.UserMetadataUpdated 
                    || other == EventType.UserStatusUpdated 
                    || other == EventType.PersonalGroupMembershipUpdated
                    || other == EventType.UsernameUpdated)
                        return true;
                    else 
                        return false;

                // Reached for every value outside the four user events, including unnamed enum
                // values, so it matches any other non-user value.
                default:
                    if(other == EventType.UserMetadataUpdated 
                    || other == EventType.UserStatusUpdated 
                    || other == EventType.PersonalGroupMembershipUpdated
                    || other == EventType.UsernameUpdated)
                        return false;
                    else
                        return true;
            }
        }
    }
}
