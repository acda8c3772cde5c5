using System;

namespace RaldeNor.Model.Enums
{
    /// <summary>
    /// Event kinds a client can subscribe to; each kind is its own bit so a request can carry
    /// several. The user kinds and the channel kinds must not be mixed in one request.
    /// </summary>
    [Flags]
    public enum EventType
    {
        None = 0,
        UserMetadataUpdated = 1,
        UserStatusUpdated = 2,
        PersonalGroupMembershipUpdated = 4,
        UsernameUpdated = 8,
        ChannelMetadataUpdated = 16
    }
}
