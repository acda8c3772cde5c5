using System.Collections;
using Fusion;
using Fusion.Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts sessions. It lives on the object tagged NetManager, beside the runner and the scene
/// manager, and stays across scene loads.
/// </summary>
public class NetManager : MonoBehaviour
{
    [SerializeField] FusionAppSettings appSettings;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        CommonVars.netRunner = GetComponent<NetworkRunner>();
        CommonVars.appSettings = appSettings;
    }

    /// <summary>
    /// Checks that someone is logged in, then loads the level. Index -1 with empty args is a public
    /// game, whose level and args are filled in here; goingToMenu loads the menu without a session.
    /// </summary>
    public IEnumerator CheckUserInfoThenLoadLevel(int sceneIndex, StartGameArgs args, bool publicGame = false, bool goingToMenu = false)
    {
        if (string.IsNullOrEmpty(AccountInfo.username) && !AccountInfo.offlineMode)
        {
            UIStuff.ShowError(LangStrings.errorLoggedOutTitle, LangStrings.errorLoggedOutMessage);
            yield break;
        }

        UIStuff.loadingState.text = "Loading...";
        UIStuff.loadingPanel.SetActive(true);

        if (goingToMenu)
        {
            SceneManager.LoadScene("Menu");
            yield break;
        }

        if (publicGame || sceneIndex == -1)
        {
            sceneIndex = string.IsNullOrEmpty(CommonVars.nextLevel) ? 2 : GetLegacySceneIndex(CommonVars.nextLevel);
            args = new StartGameArgs
            {
                GameMode = AccountInfo.offlineMode ? GameMode.Single : GameMode.Shared,
                SessionName = System.IO.Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(sceneIndex)) + "#" + Random.Range(100, 1000),
                SceneManager = GetComponent<NetworkSceneManagerDefault>(),
                Scene = GetFusionSceneRef(sceneIndex),
                CustomLobbyName = "TheLobby",
                CustomPhotonAppSettings = CommonVars.appSettings,
                AuthValues = AccountInfo.authValues
            };
        }

        // Runs on this object, which outlives the scene of the caller.
        StartCoroutine(StartTheSession(args));
    }

    IEnumerator StartTheSession(StartGameArgs args)
    {
        if (CommonVars.netRunner.IsRunning)
        {
            var shutdown = CommonVars.netRunner.Shutdown(false, ShutdownReason.Ok, false);
            yield return new WaitUntil(() => shutdown.IsCompleted);
        }

        var start = CommonVars.netRunner.StartGame(args);
        yield return new WaitUntil(() => start.IsCompleted);

        // Each peer spawns its own player once the level is loaded.
        ObjectSpawner spawner = FindObjectOfType<ObjectSpawner>();
        if (spawner)
        {
            spawner.SpawnAPlayer(CommonVars.netRunner.LocalPlayer);
        }
        UIStuff.loadingPanel.SetActive(false);
    }

    public int GetLegacySceneIndex(string levelName)
    {
        return SceneUtility.GetBuildIndexByScenePath(levelName);
    }

    public SceneRef GetFusionSceneRef(int sceneIndex)
    {
        return SceneRef.FromIndex(sceneIndex);
    }
}
