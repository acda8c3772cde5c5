/*
 * Checks Serializer end to end: every registered message type is framed and read back, fields
 * survive, older API versions carry only their fields, nested records keep their own versions,
 * unknown names are refused, and invalid requests fail before any bytes are written. A frame opens
 * with the type name under "Shared.Model.Messages", which the reader maps onto the RaldeNor
 * namespace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RaldeNor.Helpers;
using RaldeNor.Model.Enums;
using RaldeNor.Model.Messages.Client;
using RaldeNor.Model.Messages.Common;
using RaldeNor.Model.Messages.Server;
using Xunit;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages.Tests
{
    public class SerializerTests
    {
        /// <summary>
        /// Reads the private static _messageConstructors table by reflection, whose keys are full
        /// type names. Each key becomes one theory case, so a type added to the table is tested
        /// without further changes here.
        /// </summary>
        public static IEnumerable<object[]> TableTypes()
            => ((IDictionary)typeof(Serializer).GetField("_messageConstructors", BindingFlags.NonPublic | BindingFlags.Static)
                .GetValue(null)).Keys.Cast<string>().Select(name => new object[] { name });

        [Theory, MemberData(nameof(TableTypes))]
        public void EveryTableTypeIsFramedAndReadBack(string typeName)
        {
            // The type is created through its parameterless constructor and looked up in the
            // Serializer's own assembly.
            var sent = (MessageBase)Msg.Fill(Activator.CreateInstance(typeof(Serializer).Assembly.GetType(typeName)));
            var frame = Serializer.Serialize(sent);
            var got = Serializer.Deserialize(frame);

            // The frame starts with a BinaryWriter string holding the type name, with its
            // namespace prefix swapped.
            Assert.Equal(typeName.Replace("RaldeNor.Model.Messages", "Shared.Model.Messages"), new BinaryReader(new MemoryStream(frame)).ReadString());
            Assert.IsType(sent.GetType(), got);
            // Serializing the read-back message must reproduce the same bytes, so no field may be
            // lost or altered on the way.
            Assert.Equal(frame, Serializer.Serialize(got));
        }

        [Fact]
        public void ChatMessagesKeepTheirFields()
        {
            // Kind is Utc, so the time comes back unshifted and equal.
            var at = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var sent = new ClientChatMessage { ChannelName = "lobby", Content = "hé!", ScheduleSendAt = at, IsAckRequested = false };
            sent.Metadata.Add(new MetadataEntry { Key = "k", Value = "v" });
            var got = Msg.RoundTrip(sent);
            // MessageId was never set, yet it must match the sent value, so whatever the message
            // carried is framed too.
            Assert.Equal(("lobby", "hé!", sent.MessageId, false, at), (got.ChannelName, got.Content, got.MessageId, got.IsAckRequested, got.ScheduleSendAt.Value));
            Assert.Equal(("k", "v"), (got.Metadata.Single().Key, got.Metadata.Single().Value));

            var user = new UserInfo { Name = "ann", DisplayId = "ann#1", IsOnline = true, LastSeen = at };
            var reply = Msg.RoundTrip(new ServerChatMessage { ChannelName = "lobby", Content = "hi", SentAt = at, MessageId = sent.MessageId, FromUser = user });
            // SentAt must come back marked Utc, not Unspecified.
            Assert.Equal(("hi", at, DateTimeKind.Utc, sent.MessageId), (reply.Content, reply.SentAt, reply.SentAt.Kind, reply.MessageId));
            Assert.Equal(("ann", "ann#1", true, at), (reply.FromUser.Name, reply.FromUser.DisplayId, reply.FromUser.IsOnline, reply.FromUser.LastSeen));
        }

        [Fact]
        public void AFailedTicketReplyWithoutAnIdIsFramed()
        {
            var got = Msg.RoundTrip(new ServerCreateSupportTicketResponse { Success = false, FailureReason = "Too many open tickets" });
            // SupportTicketId was never set and reads back as an empty string.
            Assert.Equal((false, "", "Too many open tickets"), (got.Success, got.SupportTicketId, got.FailureReason));
        }

        [Fact]
        public void UnknownTypeNameIsRefused()
        {
            var ms = new MemoryStream();
            // Only a type name is written. Deserialize fails on the name before reading any body,
            // and the error names the mapped RaldeNor type.
            new BinaryWriter(ms).Write("Shared.Model.Messages.Client.NoSuchMessage");
            var e = Assert.Throws<TypeLoadException>(() => Serializer.Deserialize(ms.ToArray()));
            Assert.Contains("RaldeNor.Model.Messages.Client.NoSuchMessage", e.Message);
        }

        /// <summary>
        /// Each row gives a type, an older ApiVersion, fields that must survive and fields that
        /// must come back different because that version does not carry them.
        /// ClientWhisperHistoryPagedRequest keeps UniqueUserId but loses PageKey at 0.9, and the
        /// reverse at 1.2.
        /// </summary>
        [Theory]
        [InlineData(typeof(ClientChatMessage), "0.3", "Content", "MessageId,Metadata,ScheduleSendAt")]
        [InlineData(typeof(ClientChannelInfoRequest), "0.5", "ChannelName", "Page")]
        [InlineData(typeof(ClientWhisperHistoryPagedRequest), "0.9", "UniqueUserId,NewMessagesOnly", "PageKey")]
        [InlineData(typeof(ClientWhisperHistoryPagedRequest), "1.2", "PageKey", "UniqueUserId")]
        [InlineData(typeof(ClientSetMetadataRequest), "1.0", "Metadata", "ChannelName")]
        [InlineData(typeof(ClientUserInfoResponse), "1.0", "Username", "AssetVersion,RuntimePlatform")]
        [InlineData(typeof(ClientUserInfoRequest), "1.4", "UserDisplayId", "GroupMoniker")]
        [InlineData(typeof(ServerUserInfoResponse), "1.0", "Reason,Metadata,LastSeen", "ResponseToMessageId,IsOnline")]
        [InlineData(typeof(ServerChatMessage), "0.2", "ApplicationId,Content", "MessageId,Metadata")]
        [InlineData(typeof(ServerWhisperMessage), "0.4", "Content,SentAt", "MessageId,IsNew,Metadata")]
        public void OlderVersionCarriesOnlyItsFields(Type type, string version, string kept, string dropped)
        {
            var sent = Msg.At((MessageBase)Msg.Fill(Activator.CreateInstance(type)), version);
            var got = Msg.RoundTrip(sent);

            // The version travels in the frame and comes back padded to three fields.
            Assert.Equal(new Version(version).ToString(), got.ApiVersion.ToString());
            foreach (var name in kept.Split(','))
                Assert.True(Same(name), name);
            foreach (var name in dropped.Split(','))
                Assert.False(Same(name), name);

            // Lists are compared by count only, since their elements may lack value equality;
            // other values use Equals.
            bool Same(string name)
            {
                var (a, b) = (type.GetProperty(name).GetValue(sent), type.GetProperty(name).GetValue(got));
                return a is IList list ? list.Count == ((IList)b).Count : Equals(a, b);
            }
        }

        [Fact]
        public void NestedRecordsAreReadUnderTheirOwnVersions()
        {
            var sent = Msg.Fill(new ServerWelcome());
            // The message keeps its own version while the first channel is set to 1.0 and its
            // first member to 0.5. After the trip, the channel keeps IsSilenced but loses
            // Metadata, and the member keeps Name but has IsOnline false and no Metadata.
            var member = Msg.At(Msg.At(sent.AvailableChannels[0], "1.0").Members[0], "0.5");

            var got = Msg.RoundTrip(sent);
            // Single also asserts exactly one channel and one member come back.
            var channel = got.AvailableChannels.Single();
            var user = channel.Members.Single();
            Assert.Equal(("1.7.0", "1.0.0", "0.5.0"), (got.ApiVersion.ToString(), channel.ApiVersion.ToString(), user.ApiVersion.ToString()));
            Assert.True(channel.IsSilenced);
            Assert.Empty(channel.Metadata);
            Assert.Equal((member.Name, false), (user.Name, user.IsOnline));
            Assert.Empty(user.Metadata);
            Assert.Equal(sent.DisplayId, got.DisplayId);
        }

        /// <summary>
        /// Pairs a request that fails validation with a fragment of the expected message. For
        /// example, 513 ids exceed the limit of 512, and mixing user and channel event kinds is
        /// refused.
        /// </summary>
        public static TheoryData<MessageBase, string> InvalidRequests => new TheoryData<MessageBase, string>
        {
            { new ClientChatMessage { ChannelName = "lobby", Content = "" }, "payload" },
            { new ClientSetUsernameRequest { Username = "no spaces" }, @"regular expression: ^([\p{L}\-\d]){3,25}$" },
            { new ClientSubscribeEventRequest { EventTypes = EventType.UserStatusUpdated | EventType.ChannelMetadataUpdated, Subject = "ann" }, "UserStatusUpdated and ChannelMetadataUpdated do not deal with same target type (users / channels)" },
            { new ClientUnsubscribeEventRequest { EventTypes = EventType.UsernameUpdated | EventType.ChannelMetadataUpdated, Subject = "ann" }, "UsernameUpdated and ChannelMetadataUpdated" },
            { new ClientUnsubscribeEventRequest { EventTypes = EventType.UsernameUpdated, Subject = "" }, "Target must not be empty" },
            { new ClientAddUsersToPersonalGroupRequest { GroupMoniker = "friends", OtherUserIds = Enumerable.Range(0, 513).Select(i => "u" + i).ToList() }, "must not exceed 512" },
            { new ClientChatMessageTranslationRequest(), "valid message id" },
            { new ClientChatMessageTtsRequest(), "text-to-speech request without a valid message id" },
            { new ClientChannelInfoRequest(), "Invalid channel name" },
        };

        [Theory, MemberData(nameof(InvalidRequests))]
        public void InvalidRequestIsRefusedBeforeFraming(MessageBase message, string reason)
        {
            // ThrowsAny also accepts subclasses such as ArgumentNullException, and the throw must
            // come from Serialize itself, before framing.
            var e = Assert.ThrowsAny<ArgumentException>(() => Serializer.Serialize(message));
            Assert.Contains(reason, e.Message);
        }
    }
}
