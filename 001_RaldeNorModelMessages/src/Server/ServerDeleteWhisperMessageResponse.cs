/*
 * Adds nothing to ServerResponseMessageBase, so its wire layout is the base layout.
 */
namespace RaldeNor.Model.Messages.Server {
    public class ServerDeleteWhisperMessageResponse : ServerResponseMessageBase { }
}
