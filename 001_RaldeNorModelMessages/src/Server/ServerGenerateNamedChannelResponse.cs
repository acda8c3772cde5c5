namespace RaldeNor.Model.Messages.Server {
    /// <summary>
    /// Uses the same wire format as its base.
    /// </summary>
    public class ServerGenerateNamedChannelResponse : ServerGenerateChannelResponse { }
}
