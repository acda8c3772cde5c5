/*
 * Carries a channel name and a length-prefixed list of chat messages. Each message is a full
 * ServerChatMessage with its own version prefix.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server {
    public class ServerChannelHistoryResponse : MessageBase {
        public string ChannelName { get; set; }

        private List<ServerChatMessage> _chatMessages = new List<ServerChatMessage>();
        public List<ServerChatMessage> ChatMessages => _chatMessages;

        protected override void SerializeInternal(BinaryWriter writer) {
            writer.Write(ChannelName, Encoding.UTF8);
            writer.Write(ChatMessages.Count);
            // Each message's Serialize throws if its channel name or content is empty, which
            // aborts the whole response partway through writing.
            foreach (var chatMessage in ChatMessages)
                chatMessage.Serialize(writer);

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader) {
            ChannelName = reader.ReadString(Encoding.UTF8);

            // Cleared so that a reused instance holds only the messages just read.
            ChatMessages.Clear();
            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++) {
                var entry = new ServerChatMessage();
                entry.Deserialize(reader);
                ChatMessages.Add(entry);
            }

            base.DeserializeInternal(reader);
        }
    }
}
