using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Client
{
    /// <summary>
    /// Reqeusts a list of all subscribed subjects (subscription handles).
    /// </summary>
    public class ClientListSubscriptionsRequest : ClientMessageBase
    {
    }
}
