/*
 * Loads an avatar model from a URL, or falls back to the built-in default character, then parents
 * it under this object and sets up its animator for either the Menu scene or gameplay. The load
 * method can reuse an existing child, start a download through AvatarLoader that fills the loading
 * bar, or use the default. The download and default paths both end in FinalizeSkin. The flags
 * doneDownloading, downloading, hidden, settingNewAvatar and refreshingTheAvatar are shared by the
 * load method, FinalizeSkin, ShowAvatar and HideAvatar. HideAvatar marks a pending download as
 * done, so FinalizeSkin drops its result. In gameplay the finished avatar goes to the parent's
 * Inventory and Player components, and ShowItem and DontShowItem move the knife and flashlight
 * between the right hand bone and itemsParent.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SkinLoader : MonoBehaviour
{
    /// <summary>
    /// The load method compares avatarUrl with this same literal: a match shows the built-in
    /// default character, and any other URL is downloaded.
    /// </summary>
    public string avatarUrl = "https://api.readyplayer.me/v1/avatars/629e38611e270d2d0bc17d3b.glb";
    byte tries;
    /// <summary>
    /// While set, Update removes stray avatar children and eases spawnedAvatar back to a 180-degree
    /// yaw and the origin, then clears this flag itself.
    /// </summary>
    public bool straightMeUp;
    /// <summary>
    /// Holds the URL of the download in progress, or "no" when there is none. HideAvatar reads it
    /// to decide whether to report a cancelled download.
    /// </summary>
    string downloading="no";

    [SerializeField]
    GameObject loadingCharacter;
    [SerializeField]
    GameObject defaultCharacter;
    [SerializeField]
    Image loadingBar;
    [SerializeField]
    GameObject overHeadUI;
    [SerializeField]
    RuntimeAnimatorController playerAnimatorController;
    [SerializeField]
    RandomSoundPlayer2000 hitEffect;
    [SerializeField]
    AudioClip[] femaleOofSounds;
    [SerializeField]
    RuntimeAnimatorController menuMale;
    [SerializeField]
    RuntimeAnimatorController menuFemale;

    public bool firstPerson;
    Transform spawnedAvatar;
    public Animator myAnimator;
    /// <summary>
    /// ShowAvatar and HideAvatar move this object between these two points, and several checks
    /// compare transform.position with showPos to tell whether the avatar is on display.
    /// </summary>
    Vector3 showPos;
    Vector3 hidePos;
    GameObject menuCamera;
    bool menu;

    /// <summary>
    /// In the menu, while true, the load method keeps the current avatarUrl instead of taking the
    /// equipped skin. FinalizeSkin reports the result to MenuSkin and clears the flag.
    /// </summary>
    public bool settingNewAvatar;

    /// <summary>
    /// A showcase avatar skips the equipped-skin lookup and the MenuSkin callback.
    /// </summary>
    public bool avatarShowcaseAvatar;

    [HideInInspector]
    public bool refreshingTheAvatar;

    /// <summary>
    /// FinalizeSkin sets this on success and HideAvatar sets it on cancel. While it is true
    /// FinalizeSkin does nothing, so it must be cleared, as ShowAvatar does, before a new load can
    /// complete.
    /// </summary>
    public bool doneDownloading;

    /// <summary>
    /// While true, the load method shows the placeholder but returns before starting a download.
    /// </summary>
    public bool hidden;

    [SerializeField]
    Transform itemsParent;
    [SerializeField]
    Transform knife;
    [SerializeField]
    Vector3 knifePosInHand;
    [SerializeField]
    Quaternion knifeRotInHand;

    [SerializeField]
    Transform flashlight;
    [SerializeField]
    Vector3 flashlightPosInHand;
    [SerializeField]
    Quaternion flashlightRotInHand;

    /// <summary>
    /// In the Menu scene the avatar starts hidden, so a load there starts no download until
    /// ShowAvatar clears hidden.
    /// </summary>
    private void OnEnable()
    {
        showPos = new Vector3(0f, 0f, 0f);
        hidePos = new Vector3(0f, 5f, 0f);
        menuCamera = GameObject.FindWithTag("MainCamera");
        if (SceneManager.GetActiveScene().name == "Menu")
        {
            hidden = true;
        }
    }

    public void LoadMyFuckingAvatar()
    {
        bool avatarAlreadyLoaded = false;
        menu = SceneManager.GetActiveScene().name == "Menu";
        if (menu)
        {
            // Unity defers Destroy to the end of the frame, so childCount and the child indices
            // stay stable during this loop. A child survives only if it is the canvas, the
            // placeholder, the default, or a name contained in the URL's last path segment. For
            // example, a URL ending in ".../abc.glb" keeps and reactivates a child named "abc",
            // and no download starts.
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).gameObject.name != "Canvas" && transform.GetChild(i).gameObject.name != "Loading Character" && transform.GetChild(i).gameObject.name != "Default" && !avatarUrl.Split('/')[avatarUrl.Split('/').Length - 1].Contains(transform.GetChild(i).gameObject.name))
                {
                    Destroy(transform.GetChild(i).gameObject);
                }
                if (avatarUrl.Split('/')[avatarUrl.Split('/').Length - 1].Contains(transform.GetChild(i).gameObject.name))
                {
                    avatarAlreadyLoaded = true;
                    transform.GetChild(i).gameObject.SetActive(true);
                }
            }
            if (!avatarShowcaseAvatar)
            {
                // An empty first equipped skin shows an error and stops the load. Otherwise the
                // equipped skin replaces avatarUrl, unless a new avatar is being set.
                if (AccountInfo.equipped_skins[0]=="")
                {
                    UIStuff.ShowError("Failed Loading Avatar", "Something went wrong while loading your character. Please check the URL and try again.");
                    return;
                }
                if (!settingNewAvatar)
                {
                    avatarUrl = AccountInfo.equipped_skins[0];
                }
            }
        }
        if (avatarUrl != "https://api.readyplayer.me/v1/avatars/629e38611e270d2d0bc17d3b.glb")
        {
            defaultCharacter.SetActive(false);
            // The loader downloads the URL recorded in downloading, filling the loading bar, and hands
            // the avatar to FinalizeSkin, which sets doneDownloading and clears downloading to "no".
            if (!doneDownloading && !avatarAlreadyLoaded)
            {
                // Outside the menu the placeholder waits before appearing, so a fast download
                // never flashes it. In the menu the placeholder shows at once, and myAnimator
                // points at it until the real skin arrives.
                if (!menu)
                {
                    StartCoroutine(ShowPlaceholderWithDelay());
                }
                else
                {
                    // The loading bar's third ancestor is the container that is toggled.
                    // FinalizeSkin hides the same object.
                    loadingBar.transform.parent.parent.parent.gameObject.SetActive(true);
                    loadingCharacter.gameObject.SetActive(true);
                    SetupAnimator(loadingCharacter);
                }

                tries = 0;

                if (hidden)
                {
                    Debug.LogError("The user didn't wait enough for the avatar to be loaded and then be removed gracefully, so I forcefully removed it since the user is not in the correct menu anymore.");
                    return;
                }
                if (!doneDownloading)
                {
                    tries = 0;
                }
                // Recording the URL here is what lets HideAvatar detect and cancel this download.
                downloading = avatarUrl;
                StartCoroutine(AvatarLoader.Load(avatarUrl, progress => loadingBar.fillAmount = progress, FinalizeSkin));
                return;
            }
        }
        else
        {
            // The default character is finalized synchronously, without the loading bar.
            defaultCharacter.SetActive(true);
            FinalizeSkin(defaultCharacter);
        }
    }
    /// <summary>
    /// Hides the placeholder and waits on CommonVars.oneSec. It then shows the bar and the
    /// placeholder only if the download has not finished by then. If loadingCharacter is missing,
    /// it does nothing.
    /// </summary>
    IEnumerator ShowPlaceholderWithDelay()
    {
        if (loadingCharacter)
        {
            loadingCharacter.gameObject.SetActive(false);
            yield return CommonVars.oneSec;
            if (!doneDownloading)
            {
                loadingBar.transform.parent.parent.parent.gameObject.SetActive(true);
                loadingCharacter.gameObject.SetActive(true);
                SetupAnimator(loadingCharacter);
            }
        }
    }
    /// <summary>
    /// Root motion is turned off here for every skin. The menu path of FinalizeSkin turns it back
    /// on.
    /// </summary>
    void SetupAnimator(GameObject avatar)
    {
        myAnimator = avatar.GetComponent<Animator>();
        myAnimator.applyRootMotion = false;
    }
    /// <summary>
    /// Serves as the completion handler for both downloaded and default skins. It acts only while
    /// doneDownloading is false, so a result that arrives after a cancel, or a second callback, is
    /// ignored.
    /// </summary>
    void FinalizeSkin(GameObject skin)
    {
        if (!doneDownloading)
        {
            if (loadingBar != null)
            {
                loadingBar.transform.parent.parent.parent.gameObject.SetActive(false);
            }
            SetupAnimator(skin);
            if (skin != null)
            {
                downloading = "no";
                doneDownloading = true;
                // worldPositionStays false keeps the skin's local pose, so it sits relative to
                // this object rather than where it was spawned.
                skin.transform.SetParent(transform, false);
                skin.layer = 6;
                // In gameplay any downloaded skin gets the "female" animator flag and the female
                // hit sounds, while the default character keeps its own. The parent must carry
                // Inventory and Player components.
                if (!menu)
                {
                    if (skin != defaultCharacter)
                    {
                        myAnimator.SetBool("female", true);
                        hitEffect.sounds = femaleOofSounds;
                    }
                    myAnimator.runtimeAnimatorController = playerAnimatorController;
                    transform.parent.GetComponent<Inventory>().SpawnItemVisuals(myAnimator, true);
                    transform.parent.GetComponent<Player>().myAnimator=myAnimator;
                    // If the game is already running, the standing animation is skipped. A
                    // non-empty vehicle name is cleared and then restored two seconds later by
                    // PutMeInTheCar.
                    if (transform.parent.GetComponent<Player>().gameStarted)
                    {
                        transform.parent.GetComponent<Player>().RPC_SkipStandingAnimation();
                    }
                    if (!string.IsNullOrEmpty(transform.parent.GetComponent<Player>().inAVehicle))
                    {
                        StartCoroutine(PutMeInTheCar());
                    }
                }
                else
                {
                    // In the menu a skin other than the default character must be a full body, with
                    // legs. A half body reports an error and returns before the animator, position and
                    // loading placeholder are set up.
                    if (skin != defaultCharacter && !skin.transform.Find("Armature/Hips/LeftUpLeg"))
                    {
                        UIStuff.ShowError("Wrong Type of Avatar!", "Type of the avatar you chose is half body. Only full-body avatars can be used in non-VR games!");
                        return;
                    }
                    // Menu avatars use root motion and are remembered in spawnedAvatar for Update.
                    // A downloaded skin gets menuFemale and the default gets menuMale.
                    myAnimator.applyRootMotion = true;
                    spawnedAvatar = skin.transform;
                    if (skin != defaultCharacter)
                    {
                        myAnimator.runtimeAnimatorController = menuFemale;
                    }
                    else
                    {
                        myAnimator.runtimeAnimatorController = menuMale;
                    }

                    if (refreshingTheAvatar)
                    {
                        myAnimator.enabled = true;
                        skin.SetActive(true);
                        refreshingTheAvatar = false;
                    }
                    else
                    {
                        // On a plain load, an avatar that finishes while this object is away from
                        // showPos keeps its animator off until ShowAvatar enables it.
                        if (!settingNewAvatar)
                        {
                            if (transform.position != showPos)
                            {
                                myAnimator.enabled = false;
                            }
                        }
                        else
                        {
                            if (!avatarShowcaseAvatar)
                            {
                                // MenuSkin hears that the avatar is valid only after the full-body
                                // check above has passed.
                                GetComponent<MenuSkin>().AvatarValid();
                            }
                            settingNewAvatar = false;
                        }
                    }
                }
                loadingCharacter.gameObject.SetActive(false);
                // HideAvatar finds the visible avatar by sibling position, checking whether child
                // 1 is the placeholder, so the placeholder's index is set here.
                loadingCharacter.transform.SetSiblingIndex(2);
                // The armature's first child is shrunk by 0.0001, and a descendant four levels
                // down is scaled back by 10000 (0.0001 × 10000 = 1). The next descendant is
                // zeroed. The skin is then moved under the player camera and posed in front of it.
                if (firstPerson)
                {
                    skin.transform.localPosition = new Vector3(0f, 0.2f, 0f);
                    skin.transform.Find("Armature").GetChild(0).localScale = new Vector3(0.0001f, 0.0001f, 0.0001f);
                    skin.transform.Find("Armature").GetChild(0).GetChild(0).GetChild(0).GetChild(0).localScale = new Vector3(10000f, 10000f, 10000f);
                    skin.transform.Find("Armature").GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetChild(0).localScale = new Vector3(0f, 0f, 0f);
                    skin.transform.SetParent(transform.parent.Find("Camera Root/Look Root/Player Camera"));
                    skin.transform.localPosition = new Vector3(0f, -0.47f, 0.42f);
                    skin.transform.localPosition = new Vector3(0f, -0.5f, 0.42f);
                    skin.transform.localEulerAngles = new Vector3(-40f, 0f, 0f);
                    skin.transform.localScale = new Vector3(0.45f, 0.45f, 0.45f);
                    overHeadUI.SetActive(false);
                }
            }
        }
    }

    private void Update()
    {
        // Update relies on spawnedAvatar, which only the menu path of FinalizeSkin assigns.
        if (straightMeUp)
        {
            // With more than four children, every child whose name contains "Avatar" and whose
            // Animator is not myAnimator is destroyed, leaving only the current avatar.
            if (transform.childCount > 4)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    if (transform.GetChild(i).gameObject.name.Contains("Avatar") && transform.GetChild(i).gameObject.GetComponent<Animator>() != myAnimator)
                    {
                        Destroy(transform.GetChild(i).gameObject);
                    }
                }
            }
            // The avatar first rotates toward yaw 180. An angle of (0,180,0) has a magnitude of
            // 180, which falls in the 179–181 band and moves on to the position phase. At 60 fps,
            // Lerp with t = 4 × 1/60 ≈ 0.067 covers about 7% of the remaining turn each frame.
            if (spawnedAvatar.eulerAngles.magnitude > 181 || spawnedAvatar.eulerAngles.magnitude < 179)
            {
                spawnedAvatar.rotation = Quaternion.Lerp(spawnedAvatar.rotation, Quaternion.Euler(0, 180, 0), Time.deltaTime * 4f);
            }
            else
            {
                // Next the avatar moves at 4 units per second until it is within 0.2 of zero, and
                // then the flag clears.
                if (Vector3.Distance(spawnedAvatar.localPosition, Vector3.zero) > 0.2f)
                {
                    spawnedAvatar.position = Vector3.MoveTowards(spawnedAvatar.localPosition, Vector3.zero, 4f * Time.deltaTime);
                }
                else
                {
                    straightMeUp = false;
                }
            }
        }
    }
    /// <summary>
    /// Clears the parent Player's vehicle name for two seconds, then restores the saved value.
    /// </summary>
    IEnumerator PutMeInTheCar()
    {
        string temp = transform.parent.GetComponent<Player>().inAVehicle;
        transform.parent.GetComponent<Player>().inAVehicle = null;
        yield return new WaitForSeconds(2f);
        transform.parent.GetComponent<Player>().inAVehicle = temp;
    }
    /// <summary>
    /// Unless this is a showcase, it resets the load flags and reloads the equipped skin. In both
    /// cases it moves to showPos, restarts the "Special" state from time 0 and zeroes the menu
    /// camera's rotation. myAnimator is whatever SetupAnimator last set, which may still be the
    /// placeholder during a download.
    /// </summary>
    public void ShowAvatar(bool avatarShowcase)
    {
        hidden = false;
        avatarShowcaseAvatar = avatarShowcase;
        if (!avatarShowcaseAvatar)
        {
            settingNewAvatar = false;
            doneDownloading = false;
            avatarUrl = AccountInfo.equipped_skins[0];
            LoadMyFuckingAvatar();
        }
        transform.position = showPos;
        myAnimator.enabled = true;
        myAnimator.Play("Special", -1, 0f);
        menuCamera.transform.eulerAngles = Vector3.zero;
    }
    public void HideAvatar()
    {
        // A pending download is reported and marked done, so its later FinalizeSkin call does
        // nothing.
        if(downloading!="no")
        {
            UIStuff.ShowNotification("Avatar download is canceled");
            doneDownloading = true;
            downloading = "no";
        }
        hidden = true;
        // Only an avatar on display is moved away. The animator stops, a fade runs, and child 1 is
        // deactivated unless it is the placeholder, in which case child 2 is deactivated if it
        // exists.
        if (transform.position == showPos)
        {
            if (!doneDownloading)
            {
                doneDownloading = true;
            }
            transform.position = hidePos;
            myAnimator.enabled = false;
            UIStuff.code.FadeIn();
            if (transform.GetChild(1).gameObject.name != "Loading Character")
            {
                transform.GetChild(1).gameObject.SetActive(false);
            }
            else
            {
                if (transform.childCount > 2)
                {
                    transform.GetChild(2).gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Sets the animator bool of the same name. For "Knife" or "Flashlight" it also parents that
    /// object to the right hand bone at its configured pose, and any other name only sets the bool.
    /// </summary>
    public void ShowItem(string item)
    {
        myAnimator.SetBool(item, true);
        if (item == "Knife")
        {
            knife.SetParent(myAnimator.transform.Find("Armature/Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand"));
            knife.SetLocalPositionAndRotation(knifePosInHand, knifeRotInHand);
        }
        else if (item == "Flashlight")
        {
            flashlight.SetParent(myAnimator.transform.Find("Armature/Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand"));
            flashlight.SetLocalPositionAndRotation(flashlightPosInHand, flashlightRotInHand);
        }
    }
    /// <summary>
    /// Undoes ShowItem: it clears the bool and returns the item to itemsParent with a fixed local
    /// pose.
    /// </summary>
    public void DontShowItem(string item)
    {
        myAnimator.SetBool(item, false);
        if (item == "Knife")
        {
            knife.SetParent(itemsParent, false);
            knife.localPosition = Vector3.zero;
            knife.localEulerAngles = new Vector3(0f, 90f, -90f);
        }
        else if (item == "Flashlight")
        {
            flashlight.SetParent(itemsParent, false);
            flashlight.localPosition = new Vector3(-0.25f, 0f, 0f);
            flashlight.localEulerAngles = Vector3.zero;
        }
    }
}
