// Stand-in for the FiveMinuteChat asset's chat input field and its connection (asset-store package, not available from a registry).
using System.Collections.Generic;
using RaldeNor.Helpers;
using RaldeNor.Model.Messages.Client;
using TMPro;
using UnityEngine;

namespace FiveMinuteChat
{
    public static class ChatConnection
    {
        public static List<byte[]> Sent { get; } = new List<byte[]>();
        public static void Send(byte[] frame) => Sent.Add(frame);
    }
}

namespace FiveMinuteChat.UI
{
    public class ChatInputFieldBehavior : MonoBehaviour
    {
        [SerializeField] TMP_InputField inputField;
        [SerializeField] string channelName = "General";

        public void Submit()
        {
            var field = inputField ? inputField : GetComponent<TMP_InputField>();
            if (field == null || string.IsNullOrWhiteSpace(field.text)) return;
            var message = new ClientChatMessage { ChannelName = channelName, Content = field.text };
            ChatConnection.Send(Serializer.Serialize(message));
            field.text = "";
        }
    }
}
