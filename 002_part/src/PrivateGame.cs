/*
 * Checks the typed room name and shows a notification if it is empty or contains '#'. Otherwise it
 * builds Shared-mode Fusion start arguments with the room name as session name and scene index 2.
 */
using Fusion;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PrivateGame : MonoBehaviour
{
    [SerializeField] InputField roomName;

    public void JoinOrCreatePrivateGame()
    {
        if (roomName.text.Length == 0)
        {
            UIStuff.ShowNotification(LangStrings.errorEnterARoomName);
        }
        else if (roomName.text.Contains("#"))
        {
            UIStuff.ShowNotification(LangStrings.privateRoomIllegalCharacter);
        }
        else
        {
            var startGameArgs = new StartGameArgs()
            {
                GameMode = GameMode.Shared,
                SessionName = roomName.text,
                SceneManager = GameObject.FindWithTag("NetManager").GetComponent<NetworkSceneManagerDefault>(),
                Scene = SceneRef.FromIndex(2),
                CustomLobbyName = "TheLobby",
                CustomPhotonAppSettings = CommonVars.appSettings,
                AuthValues = AccountInfo.authValues
            };

            // Runs the check-then-load coroutine on the NetManager that owns it, so it is not tied
            // to this object.
            FindObjectOfType<NetManager>().StartCoroutine(FindObjectOfType<NetManager>().CheckUserInfoThenLoadLevel(2, startGameArgs, false, false));
        }
    }
}
