namespace RaldeNor.Model.Messages.Client
{
    /// <summary>
    /// Request for listing the sender's personal group names, as used in
    /// <see cref="ClientAddUsersToPersonalGroupRequest"/>.
    /// </summary>
    public class ClientListPersonalGroupNamesRequest : ClientMessageBase
    {
    }
}
