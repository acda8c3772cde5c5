/*
 * Handles the game's UI buttons and per-frame UI input: ban checks, starting or leaving network
 * sessions, the pause and emote panels, link prompts and the player's car controls. Session
 * buttons build Fusion StartGameArgs and hand them to NetManager.CheckUserInfoThenLoadLevel as a
 * coroutine. Pause, cursor and emote state lives in the static CommonVars, which Update,
 * OnApplicationFocus and PauseOrUnpause all read and write. Car actions first claim authority over
 * the car's Item and wait CommonVars.oneSec, then change lock access, kick riders or respawn the
 * car.
 */
using Fusion;
using Fusion.Photon.Realtime;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UICaller : MonoBehaviour
{
    [SerializeField] GameObject pausePanel;
    [SerializeField] GameObject emotePanel;
    [SerializeField] Button menuButton;
    [SerializeField] Button[] carKeysOtherThanSpawn;
    [SerializeField] GameObject[] emoteButtons;
    [SerializeField] Image carLock;
    [SerializeField] Sprite carLocked, carUnlocked;

    /// <summary>
    /// Set by AskIfOpenThisLink before the yes/no prompt and read by OpenTheLink when the player
    /// confirms.
    /// </summary>
    string linkToOpen;

    private void Start()
    {
        // A non-empty ban reason is reported on load. In the menu, the reason "Bad Username" opens
        // the Appeal panel, found even if inactive; any other reason shows an error with the
        // reason placed before a closing color tag.
        if (AccountInfo.banned != null && AccountInfo.banned != "")
        {
            if (SceneManager.GetActiveScene().name == "Menu" && AccountInfo.banned == "Bad Username")
                FindObjectOfType<Appeal>(true).gameObject.SetActive(true);
            else UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
        }

        if (SceneManager.GetActiveScene().name == "Menu")
        {
            // Returning to the menu ends any running network session.
            CommonVars.netRunner.Shutdown(true, ShutdownReason.Ok, false);
        }

        if (SceneManager.GetActiveScene().name != "Menu" && SceneManager.GetActiveScene().name != "Startup")
        {
            if (!CommonVars.inputManager.onScreenInput)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }

            foreach (var item in emoteButtons)
            {
                // Only the part after the first '&' is used, split on commas, so "x&wave,dance"
                // activates the buttons named wave and dance. Buttons without a matching name are
                // left as they are.
                string[] emotesToUse = AccountInfo.emotes.Split('&')[1].Split(',');
                foreach (var emote in emotesToUse)
                {
                    if (item.name == emote)
                    {
                        item.SetActive(true);
                    }
                }
            }
        }
        else
        {
            // Menu and Startup scenes use a free, visible cursor.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    /// <summary>
    /// A banned account gets the same appeal or error handling as in Start. Otherwise the game
    /// starts only from the Menu or Startup scene or after dying, with scene -1, empty start
    /// arguments and the third flag set.
    /// </summary>
    public void PlayPublicGame()
    {
        if (AccountInfo.banned != null && AccountInfo.banned != "")
        {
            if (SceneManager.GetActiveScene().name == "Menu" && AccountInfo.banned == "Bad Username")
                FindObjectOfType<Appeal>(true).gameObject.SetActive(true);
            else UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
        }
        else
        if (SceneManager.GetActiveScene().name == "Menu" || (SceneManager.GetActiveScene().name == "Startup" || CommonVars.died))
            StartCoroutine(FindObjectOfType<NetManager>().CheckUserInfoThenLoadLevel(-1, new StartGameArgs { }, true, false));
    }
    /// <summary>
    /// Starts a Fusion single-player session named "Singleplayer" on build scene 2. The scene index
    /// is passed both to the loader and as the SceneRef.
    /// </summary>
    public void PlaySinglePlayerGame()
    {
        StartCoroutine(FindObjectOfType<NetManager>().CheckUserInfoThenLoadLevel(2, new StartGameArgs
        {
            GameMode = GameMode.Single,
            SessionName = "Singleplayer",
            SceneManager = GameObject.FindWithTag("NetManager").GetComponent<NetworkSceneManagerDefault>(),
            Scene = SceneRef.FromIndex(2),
            CustomLobbyName = "TheLobby",
            CustomPhotonAppSettings = CommonVars.appSettings,
            AuthValues = AccountInfo.authValues
        }, false, false));
    }
    /// <summary>
    /// A ban shows the appeal panel or an error and returns before loading. Otherwise this joins
    /// the shared session "#Social Space" on scene 1 with up to 16 players, or a single-mode
    /// session when offline.
    /// </summary>
    public void PlaySocialSpace()
    {
        if (AccountInfo.banned != null && AccountInfo.banned != "")
        {
            var activeScene = SceneManager.GetActiveScene();
            if (activeScene.name == "Menu" && AccountInfo.banned == "Bad Username")
                FindObjectOfType<Appeal>(true).gameObject.SetActive(true);
            else UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
            return;
        }

        StartCoroutine(FindObjectOfType<NetManager>().CheckUserInfoThenLoadLevel(1, new StartGameArgs
        {
            GameMode = AccountInfo.offlineMode ? GameMode.Single : GameMode.Shared,
            SessionName = "#Social Space",
            SceneManager = GameObject.FindWithTag("NetManager").GetComponent<NetworkSceneManagerDefault>(),
            Scene = SceneRef.FromIndex(1),
            PlayerCount = 16,
            CustomLobbyName = "TheLobby",
            CustomPhotonAppSettings = CommonVars.appSettings,
            AuthValues = AccountInfo.authValues
        }, false, false));
    }

    /// <summary>
    /// Runs on both gaining and losing focus. While the local player is alive in a started game and
    /// neither the emote panel nor a terminal is open, either case calls PauseOrUnpause(false),
    /// which closes the pause panel and relocks the cursor unless on-screen input is used.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (CommonVars.inputManager && !CommonVars.died && CommonVars.ourPlayer && CommonVars.ourPlayer.gameStarted && !emotePanel.activeInHierarchy && !CommonVars.usingTerminal)
        {
            PauseOrUnpause(false);
        }
    }

    private void Update()
    {
        // Pause and emote input only count outside Menu and Startup and while no terminal is open.
        // They also need either no player under playersParent yet, or the local player alive in a
        // started game.
        if (SceneManager.GetActiveScene().name != "Menu" && SceneManager.GetActiveScene().name != "Startup" &&
            (CommonVars.playersParent.childCount == 0 || (CommonVars.ourPlayer && !CommonVars.died && CommonVars.ourPlayer.gameStarted)) &&
            !CommonVars.usingTerminal)
        {
            if (CommonVars.inputManager.pause || Input.GetButtonDown("Cancel"))
            {
                // Toggles against the shared flag, so the pause input and Cancel both open and
                // close the panel.
                PauseOrUnpause(!CommonVars.paused);
            }

            // Emotes toggle only while inAVehicle is null or empty and chat is closed.
            if (CommonVars.inputManager.horn && string.IsNullOrEmpty(CommonVars.ourPlayer.inAVehicle) && !CommonVars.usingTerminal && !CommonVars.chatOpen)
            {
                if (!AccountInfo.offlineMode)
                {
                    // Opening the emote panel hides the backpack, locks camera rotation and frees
                    // the cursor; closing it relocks the cursor and unlocks the camera.
                    emotePanel.SetActive(!emotePanel.activeInHierarchy);
                    UIStuff.backpackPanel.SetActive(false);
                    CommonVars.ourPlayer.SetCameraRotationLockState(emotePanel.activeInHierarchy);

                    if (!CommonVars.inputManager.onScreenInput)
                    {
                        Cursor.lockState = emotePanel.activeInHierarchy ? CursorLockMode.None : CursorLockMode.Locked;
                        Cursor.visible = emotePanel.activeInHierarchy;
                    }
                }
                else UIStuff.ShowNotification(LangStrings.errorFeatureNotAvailableInOfflineModeTitle);
            }
        }
    }

    /// <summary>
    /// Sets CommonVars.paused, which Update toggles from, and hides the backpack and emote panels
    /// on every call. Cursor lock follows the pause state unless on-screen input is used, and the
    /// player's camera rotation is locked while paused.
    /// </summary>
    public void PauseOrUnpause(bool pause)
    {
        pausePanel.SetActive(pause);
        CommonVars.paused = pause;
        UIStuff.backpackPanel.SetActive(false);
        UIStuff.emotePanel.SetActive(false);
        if (!CommonVars.inputManager.onScreenInput)
        {
            Cursor.lockState = pause ? CursorLockMode.None : CursorLockMode.Locked;
            Cursor.visible = pause;
        }

        if (CommonVars.ourPlayer)
            CommonVars.ourPlayer.SetCameraRotationLockState(pause);
    }

    public void AskIfGoBackToMainMenu()
    {
        UIStuff.ShowYesNoPanel(LangStrings.promptBackToMenuTitle, LangStrings.promptBackToMenuMessage,
            () => { GoBackToMainMenu(); }
        );
    }
    public void AskIfGoBackToLoginMenu()
    {

        UIStuff.ShowYesNoPanel("Go Back to the Login Menu?",
             "Are you sure you want to go back to the login menu? Please note that if you have auto login turned on, this will only refresh the game and doesn't let you change accounts! Turn off the auto login toggle first if you wish to change accounts.",
             () =>
             {
                 // The network runner is shut down before build scene 0 loads, with the loading
                 // panel shown meanwhile.
                 CommonVars.netRunner.Shutdown(true, ShutdownReason.Ok, false);
                 UIStuff.loadingState.text = "Loading login menu...";
                 UIStuff.loadingPanel.SetActive(true);
                 SceneManager.LoadScene(0);
             });
    }

    public void GoBackToMainMenu()
    {
        // Marking the player dead before shutdown stops OnApplicationFocus and the alive-player
        // case of Update from handling pause, and lets PlayPublicGame start again.
        CommonVars.died = true;
        CommonVars.netRunner.Shutdown(true, ShutdownReason.Ok, false);
        StartCoroutine(FindObjectOfType<NetManager>().CheckUserInfoThenLoadLevel(1, new StartGameArgs { }, false, true));
    }

    public void AskIfQuitTheGame()
    {
        UIStuff.ShowYesNoPanel(LangStrings.promptQuitTitle, LangStrings.promptQuitMessage,
            () => { QuitTheGame(); }
        );
    }
    void QuitTheGame()
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Bye! Come back soon :)";
        Application.Quit();
    }

    public void AskIfOpenThisLink(string link)
    {
        // The placeholder text is swapped for a page chosen by the active scene's name; scenes
        // without a case get the site's root address.
        if (link == "This Level's wiki page")
        {
            var sceneName = SceneManager.GetActiveScene().name;
            switch (sceneName)
            {
                case "Level 0":
                    link = "https://web.archive.org/web/20221022031007/https://backrooms-wiki.wikidot.com/level-0";
                    break;
                case "The Manila Room":
                    link = "https://web.archive.org/web/20260210072939/https://backrooms-wiki.wikidot.com/manila-room";
                    break;
                case "Level -0":
                    link = "https://web.archive.org/web/20240213145316/http://backrooms-wiki.wikidot.com/level-minus-0";
                    break;
                case "Level 1":
                    link = "https://web.archive.org/web/20220410020234/https://backrooms-wiki.wikidot.com/level-1";
                    break;
                case "Level 2":
                    link = "https://web.archive.org/web/20260618235920/https://backrooms-wiki.wikidot.com/level-2";
                    break;
                case "The Hub":
                    link = "https://web.archive.org/web/20230427195746/http://backrooms-wiki.wikidot.com/the-hub";
                    break;
                case "Level 19":
                    link = "https://web.archive.org/web/20260307015632/https://backrooms-wiki.wikidot.com/level-19";
                    break;
                case "Level 3":
                    link = "https://web.archive.org/web/20250922162238/https://backrooms-wiki.wikidot.com/level-3";
                    break;
                case "Level 4":
                    link = "https://web.archive.org/web/20241002175303/https://backrooms-wiki.wikidot.com/level-4";
                    break;
                case "Level 6":
                    link = "https://web.archive.org/web/20260215084825/https://backrooms-wiki.wikidot.com/level-6";
                    break;
                case "Level 12":
                    link = "https://web.archive.org/web/20260428005706/https://backrooms-wiki.wikidot.com/level-12";
                    break;
                case "Level 69":
                    link = "https://web.archive.org/web/20260608172205/https://backrooms-wiki.wikidot.com/level-69";
                    break;
                case "Level 202":
                    link = "https://web.archive.org/web/20220312193625/https://backrooms-wiki.wikidot.com/level-202";
                    break;
                case "Level Fun =)":
                    link = "https://web.archive.org/web/20220212173912/http://backrooms-wiki.wikidot.com/level-fun";
                    break;
                default:
                    link = "http://backrooms-wiki.wikidot.com";
                    break;
            }
        }
        // Stored for OpenTheLink because the confirm callback takes no arguments; the prompt shows
        // the final address inside a color tag.
        linkToOpen = link;
        UIStuff.ShowYesNoPanel(LangStrings.promptLinkTitle, LangStrings.promptLinkMessage + link + "</color>",
            () => { OpenTheLink(); }
        );
    }

    /// <summary>
    /// Starts a fresh session named after the scene index, so 3 gives "New Session#3". It is shared
    /// online, or single-mode when offline.
    /// </summary>
    public void LoadANewSession(int sceneIndex)
    {
        StartCoroutine(FindObjectOfType<NetManager>().CheckUserInfoThenLoadLevel(sceneIndex, new StartGameArgs
        {
            GameMode = AccountInfo.offlineMode ? GameMode.Single : GameMode.Shared,
            SessionName = "New Session#" + sceneIndex,
            SceneManager = GameObject.FindWithTag("NetManager").GetComponent<NetworkSceneManagerDefault>(),
            Scene = SceneRef.FromIndex(sceneIndex),
            CustomPhotonAppSettings = CommonVars.appSettings,
            CustomLobbyName = "TheLobby",
            AuthValues = AccountInfo.authValues
        }, false, false));
    }

    private void OpenTheLink()
    {
        // The loading panel is shown for one second of scaled game time while the browser opens.
        StartCoroutine(EnableLoadingPanelForASec());
        Application.OpenURL(linkToOpen);
    }
    private IEnumerator EnableLoadingPanelForASec()
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Opening your browser...";
        yield return new WaitForSeconds(1);
        UIStuff.loadingPanel.SetActive(false);
    }
    public void PrivateGameStart()
    {
        // Takes the last child under playersParent and runs its UnFreeze coroutine on that Player,
        // so the coroutine belongs to the player object rather than this UI object.
        CommonVars.playersParent.GetChild(CommonVars.playersParent.childCount - 1).GetComponent<Player>().StartCoroutine(CommonVars.playersParent.GetChild(CommonVars.playersParent.childCount - 1).GetComponent<Player>().UnFreeze());
    }

    public void CameraNextPlayer()
    {
        FindObjectOfType<PlayerCamera>().NextPlayer();
    }
    public void CameraPrevPlayer()
    {
        FindObjectOfType<PlayerCamera>().PreviousPlayer();
    }

    public void ComingSoon()
    {
        UIStuff.ShowError(LangStrings.comingSoonTitle, LangStrings.comingSoonMessage);
    }

    public void CarLockUnlock()
    {
        StartCoroutine(LockOrUnlockAfterASecond());
    }
    /// <summary>
    /// Claims authority over the car's Item for the local player and waits before changing the
    /// car's access.
    /// </summary>
    private IEnumerator LockOrUnlockAfterASecond()
    {
        CommonVars.ourCar.GetComponentInChildren<Item>().AssignProperAuthority(CommonVars.ourPlayer.myRef);
        yield return CommonVars.oneSec;
        // Kicking runs in its own coroutine with its own one-second wait, so its exit RPCs go out
        // after the access change below.
        CarKickPeopleOut();
        // If access holds our username it becomes "Unlocked"; any other value, such as "Unlocked"
        // or another name, becomes our username.
        if (CommonVars.ourCar.GetComponentInChildren<Item>().access == AccountInfo.username)
        {
            CommonVars.ourCar.GetComponentInChildren<Item>().access = "Unlocked";
            carLock.sprite = carLocked;
            UIStuff.ShowNotification(LangStrings.notifVehicleUnlocked);
        }
        else
        {
            CommonVars.ourCar.GetComponentInChildren<Item>().access = AccountInfo.username;
            carLock.sprite = carUnlocked;
            UIStuff.ShowNotification(LangStrings.notifVehicleLocked);
        }
    }

    public void CarKickPeopleOut()
    {
        StartCoroutine(KickPeopleOutAfterASecond());
    }
    private IEnumerator KickPeopleOutAfterASecond()
    {
        CommonVars.ourCar.GetComponentInChildren<Item>().AssignProperAuthority(CommonVars.ourPlayer.myRef);
        yield return CommonVars.oneSec;
        // Every Player found under the car whose username differs from the local user is sent an
        // exit RPC with its passenger seat number.
        foreach (var item in CommonVars.ourCar.GetComponentsInChildren<Player>())
        {
            if (item.username != AccountInfo.username)
            {
                item.RPC_EnterOrExitVehicle(false, CommonVars.ourCar.GetComponentInChildren<Item>(), (byte)item.myPassengerNum, true, false, false, default);
            }
        }

        // If the car's parent carries a BuggyControl, ourCar moves up to the parent's
        // NetworkObject, so the animation call and later car actions start from there.
        if (CommonVars.ourCar.transform.parent.GetComponent<BuggyControl>() != null)
        {
            CommonVars.ourCar = CommonVars.ourCar.transform.parent.GetComponent<NetworkObject>();
        }

        CommonVars.ourCar.GetComponentInChildren<RPCPlayMyAnimation>().RPCPlay();
    }

    public void CarSpawn()
    {
        // Spawning re-enables the other car key buttons, which CarRemove disables.
        foreach (var item in carKeysOtherThanSpawn)
        {
            item.interactable = true;
        }
        StartCoroutine(CarDespawnAndSpawn());
    }
    IEnumerator CarDespawnAndSpawn()
    {
        // An existing car is emptied and despawned, then a one-second wait passes before the new
        // one is spawned.
        if (CommonVars.ourCar != null)
        {
            CommonVars.ourCar.GetComponentInChildren<Item>().KickEveryoneAndDespawn();
            yield return CommonVars.oneSec;
        }

        // The car skin is the fourth equipped skin when more than three are equipped; with three
        // or fewer, an empty string is passed.
        FindObjectOfType<ObjectSpawner>().SpawnThePlayerCar(CommonVars.ourPlayer.myRef, AccountInfo.equipped_skins.Length > 3 ? AccountInfo.equipped_skins[3] : "", CommonVars.ourPlayer);
        // Two one-second waits pass before the animation plays on whatever CommonVars.ourCar
        // references at that point.
        yield return CommonVars.oneSec;
        yield return CommonVars.oneSec;
        CommonVars.ourCar.GetComponentInChildren<RPCPlayMyAnimation>().RPCPlay();
        carLock.sprite = carUnlocked;
    }
    public void CarRemove()
    {
        foreach (var item in carKeysOtherThanSpawn)
        {
            item.interactable = false;
        }
        // Unlike the coroutines, removal claims authority and despawns in the same frame, with no
        // wait in between.
        CommonVars.ourCar.GetComponentInChildren<Item>().AssignProperAuthority(CommonVars.ourPlayer.myRef);
        CommonVars.ourCar.GetComponentInChildren<Item>().KickEveryoneAndDespawn();
        UIStuff.ShowNotification(LangStrings.notifVehicleRemoved);
        carLock.sprite = carUnlocked;
    }

    public void DoEmote(int which)
    {
        // The "horn" input is raised for one frame before the chosen emote number is sent through
        // the local player's RPC.
        CommonVars.inputManager.InputDownForAFrame("horn");
        CommonVars.ourPlayer.RPC_Emote(which);
    }
}
