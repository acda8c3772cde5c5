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
    /// Checks that someone is logged in and not banned, then loads the level. Index -1 with empty args
    /// is a public game, whose level and args are filled in here; goingToMenu loads the menu without a
    /// session, where UICaller shows a ban.
    /// </summary>
    public IEnumerator CheckUserInfoThenLoadLevel(int sceneIndex, StartGameArgs args, bool publicGame = false, bool goingToMenu = false)
    {
        if (string.IsNullOrEmpty(AccountInfo.username) && !AccountInfo.offlineMode)
        {
            UIStuff.ShowError(LangStrings.errorLoggedOutTitle, LangStrings.errorLoggedOutMessage);
            yield break;
        }
        if (!goingToMenu && !string.IsNullOrEmpty(AccountInfo.banned))
        {
            UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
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
        // Each peer spawns its own player as the level loads, before the level's Start calls. Added
        // after StartGame, so the runner takes the loaded level first.
        SceneManager.sceneLoaded += SpawnOurPlayer;
        yield return new WaitUntil(() => start.IsCompleted);
        SceneManager.sceneLoaded -= SpawnOurPlayer;
        UIStuff.loadingPanel.SetActive(false);
    }

    void SpawnOurPlayer(Scene scene, LoadSceneMode mode)
    {
        ObjectSpawner spawner = FindObjectOfType<ObjectSpawner>();
        if (spawner)
        {
            spawner.SpawnAPlayer(CommonVars.netRunner.LocalPlayer);
        }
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
