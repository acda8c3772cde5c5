/*
 * Joins a shared-mode Fusion session named after this object, passing the scene found from the
 * name's prefix to the network manager's coroutine.
 */
using UnityEngine;
using Fusion;

public class JoinSessionOfMyName : MonoBehaviour
{
    public void JoinSession()
    {
        NetManager netMan = FindObjectOfType<NetManager>();

        // Keeps the text before the first '#': "Arena#42" gives "Arena", and a name without '#'
        // stays whole.
        string nameWithOutRandomCode =  gameObject.name.Split('#')[0];
        int indexOfCommonSceneRef = netMan.GetLegacySceneIndex(nameWithOutRandomCode);


        StartCoroutine( netMan.CheckUserInfoThenLoadLevel(indexOfCommonSceneRef, new StartGameArgs() {
            GameMode = GameMode.Shared,
            SessionName = this.gameObject.name,
            SceneManager = GameObject.FindWithTag("NetManager").GetComponent<NetworkSceneManagerDefault>(),
            Scene = netMan.GetFusionSceneRef(indexOfCommonSceneRef),
            CustomLobbyName = "TheLobby",
            CustomPhotonAppSettings = CommonVars.appSettings,
            AuthValues = AccountInfo.authValues,
        } ));
    }
}
