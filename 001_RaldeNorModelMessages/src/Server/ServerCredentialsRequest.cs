/*
 * Carries no body of its own, so only the version prefix is sent.
 */
using RaldeNor.Extensions;
namespace RaldeNor.Model.Messages.Server {
    public class ServerCredentialsRequest : MessageBase { }
}
