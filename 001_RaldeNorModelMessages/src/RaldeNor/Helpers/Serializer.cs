/*
 * Turns messages into byte arrays and back. Each frame holds the message type's full name, written
 * with BinaryWriter's built-in 7-bit length-prefixed string, followed by the body that the message
 * itself writes. On the way out the namespace prefix is rewritten to Shared.Model.Messages, and on
 * the way in it is rewritten back. Deserialize uses the name to find a parameterless constructor
 * in a static table, builds an empty message, and lets it read its own body from the same reader.
 * Only types listed in the table can be received; any other name throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using RaldeNor.Model.Messages;

namespace RaldeNor.Helpers 
{
    using RaldeNor.Model.Messages.Client;
    using RaldeNor.Model.Messages.Server;
    
    /// <summary>
    /// A stateless class with only static members. The constructor table is built once on first use
    /// and only read afterwards.
    /// </summary>
    public class Serializer
    {
        /// <summary>
        /// The table is keyed by the full type name in its RaldeNor namespace form, the form
        /// Deserialize produces after its rewrite. A new message type must be added here, or it can
        /// be serialized but not deserialized. A duplicate key makes the dictionary initializer
        /// throw while the static field is set up, which breaks every use of the class. Each listed
        /// type needs a public parameterless constructor, because GetConstructor returns null
        /// otherwise and the Invoke call in Deserialize would fail.
        /// </summary>
        private static readonly Dictionary<string, ConstructorInfo> _messageConstructors = 
            new Dictionary<string, ConstructorInfo>(){{typeof(ServerAck).FullName, typeof(ServerAck).GetConstructor(Type.EmptyTypes)}, {typeof(ServerAddUsersToPersonalGroupResponse).FullName, typeof(ServerAddUsersToPersonalGroupResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerChannelHistoryResponse).FullName, typeof(ServerChannelHistoryResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerChannelHistoryPagedResponse).FullName, typeof(ServerChannelHistoryPagedResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerChannelInfoResponse).FullName, typeof(ServerChannelInfoResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerChatMessage).FullName, typeof(ServerChatMessage).GetConstructor(Type.EmptyTypes)}, {typeof(ServerChatMessageTranslationResponse).FullName, typeof(ServerChatMessageTranslationResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerChatMessageTtsResponse).FullName, typeof(ServerChatMessageTtsResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerCreateSupportTicketResponse).FullName, typeof(ServerCreateSupportTicketResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerCredentialsRequest).FullName, typeof(ServerCredentialsRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ServerDeleteChannelResponse).FullName, typeof(ServerDeleteChannelResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerDeleteChatMessageResponse).FullName, typeof(ServerDeleteChatMessageResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerDeleteWhisperMessageResponse).FullName, typeof(ServerDeleteWhisperMessageResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerGenerateChannelResponse).FullName, typeof(ServerGenerateChannelResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerGenerateNamedChannelResponse).FullName, typeof(ServerGenerateNamedChannelResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerGetSupportTicketResponse).FullName, typeof(ServerGetSupportTicketResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerGoodbye).FullName, typeof(ServerGoodbye).GetConstructor(Type.EmptyTypes)}, {typeof(ServerHello).FullName, typeof(ServerHello).GetConstructor(Type.EmptyTypes)}, {typeof(ServerJoinChannelResponse).FullName, typeof(ServerJoinChannelResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerLeaveChannelResponse).FullName, typeof(ServerLeaveChannelResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerListPersonalGroupNamesServerResponse).FullName, typeof(ServerListPersonalGroupNamesServerResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerListSubscriptionsResponse).FullName, typeof(ServerListSubscriptionsResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerP2PStreamEndpointInfoRequest).FullName, typeof(ServerP2PStreamEndpointInfoRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ServerP2PStreamNegotiationRequest).FullName, typeof(ServerP2PStreamNegotiationRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ServerRemoveUsersFromPersonalGroupResponse).FullName, typeof(ServerRemoveUsersFromPersonalGroupResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerSetMetadataResponse).FullName, typeof(ServerSetMetadataResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerSetUsernameResponse).FullName, typeof(ServerSetUsernameResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerSubscribeEventResponse).FullName, typeof(ServerSubscribeEventResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerSupportTicketMessage).FullName, typeof(ServerSupportTicketMessage).GetConstructor(Type.EmptyTypes)}, {typeof(ServerUnsubscribeEventResponse).FullName, typeof(ServerUnsubscribeEventResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerUserEvent).FullName, typeof(ServerUserEvent).GetConstructor(Type.EmptyTypes)}, {typeof(ServerUserBanInfoMessage).FullName, typeof(ServerUserBanInfoMessage).GetConstructor(Type.EmptyTypes)}, {typeof(ServerUserKickInfoMessage).FullName, typeof(ServerUserKickInfoMessage).GetConstructor(Type.EmptyTypes)}, {typeof(ServerUserInfoRequest).FullName, typeof(ServerUserInfoRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ServerUserInfoResponse).FullName, typeof(ServerUserInfoResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerUserInfosResponse).FullName, typeof(ServerUserInfosResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerUserSilenceInfoMessage).FullName, typeof(ServerUserSilenceInfoMessage).GetConstructor(Type.EmptyTypes)}, {typeof(ServerWelcome).FullName, typeof(ServerWelcome).GetConstructor(Type.EmptyTypes)}, {typeof(ServerWhisperMessage).FullName, typeof(ServerWhisperMessage).GetConstructor(Type.EmptyTypes)}, {typeof(ServerWhisperHistoryResponse).FullName, typeof(ServerWhisperHistoryResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ServerWhisperHistoryPagedResponse).FullName, typeof(ServerWhisperHistoryPagedResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ClientAddUsersToPersonalGroupRequest).FullName, typeof(ClientAddUsersToPersonalGroupRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientChannelHistoryRequest).FullName, typeof(ClientChannelHistoryRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientChannelHistoryPagedRequest).FullName, typeof(ClientChannelHistoryPagedRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientChannelInfoRequest).FullName, typeof(ClientChannelInfoRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientChatMessage).FullName, typeof(ClientChatMessage).GetConstructor(Type.EmptyTypes)}, {typeof(ClientChatMessageTranslationRequest).FullName, typeof(ClientChatMessageTranslationRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientChatMessageTtsRequest).FullName, typeof(ClientChatMessageTtsRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientCreateSupportTicketRequest).FullName, typeof(ClientCreateSupportTicketRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientCredentialsResponse).FullName, typeof(ClientCredentialsResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ClientDeleteChannelRequest).FullName, typeof(ClientDeleteChannelRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientDeleteChatMessageRequest).FullName, typeof(ClientDeleteChatMessageRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientDeleteWhisperMessageRequest).FullName, typeof(ClientDeleteWhisperMessageRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientEncryptedSymmetricKey).FullName, typeof(ClientEncryptedSymmetricKey).GetConstructor(Type.EmptyTypes)}, {typeof(ClientGenerateChannelRequest).FullName, typeof(ClientGenerateChannelRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientGenerateNamedChannelRequest).FullName, typeof(ClientGenerateNamedChannelRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientGetSupportTicketRequest).FullName, typeof(ClientGetSupportTicketRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientJoinChannelRequest).FullName, typeof(ClientJoinChannelRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientLeaveChannelRequest).FullName, typeof(ClientLeaveChannelRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientListPersonalGroupNamesRequest).FullName, typeof(ClientListPersonalGroupNamesRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientListSubscriptionsRequest).FullName, typeof(ClientListSubscriptionsRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientReportChatMessageRequest).FullName, typeof(ClientReportChatMessageRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientP2PStreamEndpointInfoRequest).FullName, typeof(ClientP2PStreamEndpointInfoRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientP2PStreamNegotiationRequest).FullName, typeof(ClientP2PStreamNegotiationRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientRemoveUsersFromPersonalGroupRequest).FullName, typeof(ClientRemoveUsersFromPersonalGroupRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientSendSupportTicketMessageRequest).FullName, typeof(ClientSendSupportTicketMessageRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientSetMetadataRequest).FullName, typeof(ClientSetMetadataRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientSetUsernameRequest).FullName, typeof(ClientSetUsernameRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientSubscribeEventRequest).FullName, typeof(ClientSubscribeEventRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientUnsubscribeEventRequest).FullName, typeof(ClientUnsubscribeEventRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientUserInfoRequest).FullName, typeof(ClientUserInfoRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientUserInfoResponse).FullName, typeof(ClientUserInfoResponse).GetConstructor(Type.EmptyTypes)}, {typeof(ClientWhisperMessage).FullName, typeof(ClientWhisperMessage).GetConstructor(Type.EmptyTypes)}, {typeof(ClientWhisperHistoryRequest).FullName, typeof(ClientWhisperHistoryRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientWhisperHistoryPagedRequest).FullName, typeof(ClientWhisperHistoryPagedRequest).GetConstructor(Type.EmptyTypes)}, {typeof(ClientWhisperMessageReceivedRequest).FullName, typeof(ClientWhisperMessageReceivedRequest).GetConstructor(Type.EmptyTypes)}, {typeof(HeartbeatMessage).FullName, typeof(HeartbeatMessage).GetConstructor(Type.EmptyTypes)}};
    

        /// <summary>
        /// Validate runs before anything is written, so a message it rejects produces no bytes at
        /// all.
        /// </summary>
        public static byte[] Serialize(MessageBase message)
        {
            message.Validate();
            using(var ms = new MemoryStream())
            {
                // Only ms.ToArray is returned, and it is taken before the streams are disposed.
                // The caller gets a standalone copy of the bytes.
                using(var writer = new BinaryWriter(ms, Encoding.UTF8))
                {
                    // GetType gives the runtime type, so a derived message is named by its own
                    // type and not as MessageBase.
                    var type = message.GetType();
                    // With no Encoding argument this is BinaryWriter's own string overload, with a
                    // 7-bit length and UTF-8 bytes, not the Int32-prefixed extension. Replace
                    // swaps every occurrence, so a name beginning RaldeNor.Model.Messages. goes
                    // out beginning Shared.Model.Messages.
                    writer.Write(type.FullName.Replace("RaldeNor.Model.Messages", "Shared.Model.Messages"));
                    // The body follows the name directly. Its layout is whatever the message's
                    // Serialize writes, and it must be read back in the same order by its
                    // Deserialize.
                    message.Serialize(writer);

                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Builds a message object from a frame made by Serialize. Null data makes MemoryStream
        /// throw ArgumentNullException, and a frame cut short makes the reader throw
        /// EndOfStreamException.
        /// </summary>
        public static MessageBase Deserialize( byte[] data )
        {
            using(var ms = new MemoryStream(data))
            {
                using(var reader = new BinaryReader(ms, Encoding.UTF8))
                {
                    // BinaryReader's own ReadString, which matches the 7-bit prefixed name written
                    // in Serialize, not the Int32-prefixed extension.
                    var messageTypeName = reader.ReadString();

                    //Hack until all Gateways and clients have updated
                    messageTypeName = messageTypeName.Replace("Shared.Model.Messages", "RaldeNor.Model.Messages");

                    // Because Replace is a no-op on names already in the RaldeNor form, both
                    // prefixes are accepted. Any name not in the table, even a real MessageBase
                    // type, is rejected here before anything is constructed.
                    if (!_messageConstructors.ContainsKey(messageTypeName))
                        throw new TypeLoadException("Unable to load message type " + messageTypeName);

                    // Each call builds a fresh instance. The cast relies on every table entry
                    // deriving from MessageBase.
                    var message = (MessageBase)_messageConstructors[messageTypeName].Invoke(new object[0]);
                    // The reader sits just after the type name, so the message reads its body from
                    // the start. Bytes left after the body are not checked.
                    message.Deserialize(reader);

                    return message;
                }
            }
        }
    }
}
