/*
 * Round-trips a chat message through Serializer. It builds a ClientChatMessage, turns it into a
 * byte frame, reads it back and prints the type, frame length, API version and fields. It then
 * shows that a message with empty Content is refused with an ArgumentException.
 */
using System;
using RaldeNor.Helpers;
using RaldeNor.Model.Messages.Client;

namespace ChatExample
{
    public static class Program
    {
        public static void Main()
        {
            var frame = Serializer.Serialize(new ClientChatMessage { ChannelName = "lobby", Content = "Hello, chat!" });
            var message = (ClientChatMessage)Serializer.Deserialize(frame);
            Console.WriteLine($"Read back {message.GetType().Name} from {frame.Length} bytes, API version {message.ApiVersion}");
            Console.WriteLine($"Channel: {message.ChannelName}");
            Console.WriteLine($"Content: {message.Content}");
            Console.WriteLine($"Ack requested: {message.IsAckRequested}");

            try
            {
                // Content is empty here, so Serialize throws and no frame comes back.
                Serializer.Serialize(new ClientChatMessage { ChannelName = "lobby", Content = "" });
            }
            catch (ArgumentException e)
            {
                Console.WriteLine($"Refused: {e.Message}");
            }
        }
    }
}
