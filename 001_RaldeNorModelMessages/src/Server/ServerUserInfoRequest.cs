/*
 * Has no fields or overrides, so its wire form is entirely MessageBase's.
 */
namespace RaldeNor.Model.Messages.Server
{
    public class ServerUserInfoRequest : MessageBase
    {
    }
}
