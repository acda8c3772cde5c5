/*
 * A heartbeat that carries only the base message fields and adds no data of its own.
 */
namespace RaldeNor.Model.Messages.Client
{
    public class HeartbeatMessage : ClientMessageBase
    { }
}
