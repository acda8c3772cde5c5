/*
 * Turns keyboard, gamepad-axis or on-screen touch input into public bool flags such as forward,
 * jump and use, which other components read each frame, and lets the player rebind keys. Start
 * loads rebound keys from PlayerPrefs and fills the key labels. Outside the Menu scene it also
 * picks the UI to show for WebGL, for Android or for the saved on-screen preference. Update then
 * polls one of three sources, while touch buttons call ForwardOrBackward, RightOrLeft, Run,
 * Handbrake or InputDownForAFrame; the last pauses polling while it pulses a flag for one frame.
 * Rebinding is a two-step hand-off: SetCustomInput arms it, and OnGUI completes it through
 * SetThisCustomInput.
 */
using System;
using System.Collections;
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Update reads this only while on-screen input is on and the player is on foot; if it is
    /// unassigned, the direction flags keep whatever values they had.
    /// </summary>
    [SerializeField]
    private bl_Joystick walkingJoystick;
    /// <summary>
    /// ScreenInput toggles only element 0 of this array, while Start's first-run Android branch
    /// activates every element.
    /// </summary>
    public GameObject[] showWhenMobile;
    [SerializeField] private GameObject[] hideWhenMobile;
    [SerializeField] private GameObject[] showWhenWebGL;
    [SerializeField] private GameObject[] hideWhenWebGL;
    [SerializeField] private GameObject jumpButton;
    [SerializeField] private GameObject carInput;
    [SerializeField] private GameObject walkInput;
    [SerializeField] private GameObject sleepInput;

    /// <summary>
    /// Start fills these labels only if forwardKeyName is assigned, and then it writes all twelve,
    /// so they are expected to be assigned together. SetThisCustomInput also expects each label's
    /// parent to hold a Button.
    /// </summary>
    [SerializeField] private RTLTMPro.RTLTextMeshPro forwardKeyName;
    [SerializeField] private RTLTMPro.RTLTextMeshPro backwardKeyName;
    [SerializeField] private RTLTMPro.RTLTextMeshPro leftKeyName;
    [SerializeField] private RTLTMPro.RTLTextMeshPro rightKeyName;
    [SerializeField] private RTLTMPro.RTLTextMeshPro runKeyName;
    [SerializeField] private RTLTMPro.RTLTextMeshPro jumpKeyName;
    [SerializeField] private RTLTMPro.RTLTextMeshPro hornKeyName;
    [SerializeField] private RTLTMPro.RTLTextMeshPro useKeyName;
    [SerializeField] private RTLTMPro.RTLTextMeshPro pauseKeyName;
    [SerializeField] private RTLTMPro.RTLTextMeshPro switchKeyName;
    [SerializeField] private RTLTMPro.RTLTextMeshPro chatKeyName;
    [SerializeField] private RTLTMPro.RTLTextMeshPro inventoryKeyName;

    /// <summary>
    /// Update overwrites these flags every frame unless overrideUsualInput is set. Forward,
    /// backward, left, right, run and jump stay true while held; the rest are true only in the
    /// frame a press starts.
    /// </summary>
    [HideInInspector]
    public bool forward;
    [HideInInspector]
    public bool backward;
    [HideInInspector]
    public bool left;
    [HideInInspector]
    public bool right;
    [HideInInspector]
    public bool run;
    [HideInInspector]
    public bool jump;
    [HideInInspector]
    public bool horn;
    [HideInInspector]
    public bool pause;
    [HideInInspector]
    public bool use;
    [HideInInspector]
    public bool switchWeapons;
    [HideInInspector]
    public bool chat;
    [HideInInspector]
    public bool inventory;

    /// <summary>
    /// These keys are used only when overrideDefaultInput is true. Start replaces each one with the
    /// KeyCode name saved under its CustomInput_ pref.
    /// </summary>
    private KeyCode forwardKey = KeyCode.W;
    private KeyCode backwardKey = KeyCode.S;
    private KeyCode leftKey = KeyCode.A;
    private KeyCode rightKey = KeyCode.D;
    private KeyCode runKey = KeyCode.LeftShift;
    private KeyCode jumpKey = KeyCode.Space;
    private KeyCode hornKey = KeyCode.Q;
    private KeyCode pauseKey = KeyCode.Escape;
    private KeyCode useKey = KeyCode.E;
    private KeyCode switchKey = KeyCode.Tab;
    private KeyCode chatKey = KeyCode.T;
    private KeyCode inventoryKey = KeyCode.F;
    /// <summary>
    /// When false, keyboard polling uses the project's named Input axes and buttons. Start sets it
    /// true when the CustomInput pref is 1 but never sets it false.
    /// </summary>
    public bool overrideDefaultInput;
    [HideInInspector]
    public bool onFootInput = true;

    [HideInInspector]
    public bool onScreenInput;

    /// <summary>
    /// In the Menu scene, Start only loads keys and labels, and it skips the platform UI and the
    /// input-mode prefs.
    /// </summary>
    private bool menu;
    private void Start()
    {
        // Cached once and reused by every KeepThisOnForAFrame pulse.
        oneFrame = new WaitForEndOfFrame();
        menu = SceneManager.GetActiveScene().name == "Menu";
        // Each key is stored as its KeyCode name, as SetThisCustomInput writes it, so Enum.Parse
        // restores the same value; for example, a saved "LeftControl" becomes KeyCode.LeftControl.
        if (PlayerPrefs.HasKey("CustomInput_Forward"))
        {
            forwardKey = (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CustomInput_Forward"));
        }
        if (PlayerPrefs.HasKey("CustomInput_Backward"))
        {
            backwardKey = (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CustomInput_Backward"));
        }
        if (PlayerPrefs.HasKey("CustomInput_Left"))
        {
            leftKey = (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CustomInput_Left"));
        }
        if (PlayerPrefs.HasKey("CustomInput_Right"))
        {
            rightKey = (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CustomInput_Right"));
        }
        if (PlayerPrefs.HasKey("CustomInput_Run"))
        {
            runKey = (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CustomInput_Run"));
        }
        if (PlayerPrefs.HasKey("CustomInput_Horn"))
        {
            hornKey = (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CustomInput_Horn"));
        }
        if (PlayerPrefs.HasKey("CustomInput_Use"))
        {
            useKey = (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CustomInput_Use"));
        }
        if (PlayerPrefs.HasKey("CustomInput_Pause"))
        {
            pauseKey = (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CustomInput_Pause"));
        }
        if (PlayerPrefs.HasKey("CustomInput_Jump"))
        {
            jumpKey = (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CustomInput_Jump"));
        }
        if (PlayerPrefs.HasKey("CustomInput_Switch"))
        {
            switchKey = (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CustomInput_Switch"));
        }
        if (PlayerPrefs.HasKey("CustomInput_Chat"))
        {
            chatKey = (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CustomInput_Chat"));
        }
        if (PlayerPrefs.HasKey("CustomInput_Inventory"))
        {
            inventoryKey = (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CustomInput_Inventory"));
        }
        // The label text is taken from the keys after any saved rebinds have been applied, so it
        // shows the live bindings.
        if (forwardKeyName)
        {
            forwardKeyName.text = forwardKey.ToString();
            backwardKeyName.text = backwardKey.ToString();
            leftKeyName.text = leftKey.ToString();
            rightKeyName.text = rightKey.ToString();
            runKeyName.text = runKey.ToString();
            useKeyName.text = useKey.ToString();
            hornKeyName.text = hornKey.ToString();
            jumpKeyName.text = jumpKey.ToString();
            pauseKeyName.text = pauseKey.ToString();
            switchKeyName.text = switchKey.ToString();
            chatKeyName.text = chatKey.ToString();
            inventoryKeyName.text = inventoryKey.ToString();
        }
        if (!menu)
        {
            // The WebGL object lists are applied whatever the on-screen preference says.
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                foreach (GameObject g in showWhenWebGL)
                {
                    g.SetActive(true);
                }

                foreach (GameObject g in hideWhenWebGL)
                {
                    g.SetActive(false);
                }
            }
            
            // With no saved preference, Android defaults to touch controls, and other platforms
            // leave onScreenInput false and keep polling the keyboard.
            if (!PlayerPrefs.HasKey("OnScreenInput"))
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    onScreenInput = true;
                    foreach (GameObject g in showWhenMobile)
                    {
                        g.SetActive(true);
                    }

                    foreach (GameObject g in hideWhenMobile)
                    {
                        g.SetActive(false);
                    }
                }
            }
            else
            {
                // A saved value of 1 or 0 is applied through ScreenInput so that it waits for the
                // game to start; any other value changes nothing.
                if (PlayerPrefs.GetInt("OnScreenInput") == 1)
                {
                    StartCoroutine(ScreenInput(true));
                }
                else if (PlayerPrefs.GetInt("OnScreenInput") == 0)
                {
                    StartCoroutine(ScreenInput(false));
                }
            }

            // Only this pref switches to the rebound keys; saving a rebind does not set it.
            if (PlayerPrefs.GetInt("CustomInput") == 1)
            {
                overrideDefaultInput = true;
            }
        }
    }

    public IEnumerator ScreenInput(bool show)
    {
        // The first child of playersParent is the player waited on. If the parent is unassigned or
        // has no children, the wait is skipped and the UI changes at once.
        if (CommonVars.playersParent && CommonVars.playersParent.childCount > 0 && !CommonVars.playersParent.GetChild(0).GetComponent<Player>().gameStarted)
        {
            yield return new WaitUntil(() => CommonVars.playersParent.GetChild(0).GetComponent<Player>().gameStarted);
        }
        onScreenInput = show;
        // Unlike Start's Android branch, this toggles only the first showWhenMobile object and
        // leaves hideWhenMobile untouched.
        if (showWhenMobile.Length > 0)
        {
            showWhenMobile[0].SetActive(show);
        }

        // Only runs when the player is in a vehicle. It passes show=true, so for a passenger
        // (myPassengerNum not 0) it shows the vehicle controls with driver-only parts disabled.
        if (CommonVars.ourPlayer && !string.IsNullOrEmpty(CommonVars.ourPlayer.inAVehicle))
        {
            ShowOrHideVehicleInput(true, CommonVars.ourPlayer.myPassengerNum != 0);
        }
    }

    /// <summary>
    /// Rebinding reads Event.current.keyCode inside OnGUI, because Event.current is only set during
    /// GUI callbacks. OnGUI can run several times per frame, and the first key event clears
    /// waitingForInput, so one key press is saved only once.
    /// </summary>
    private void OnGUI()
    {
        if (waitingForInput)
        {
            // A mouse click sets anyKeyDown but raises no KeyDown event, so requiring both means
            // only a keyboard key ends the wait.
            if (Input.anyKeyDown && Event.current.type == EventType.KeyDown)
            {
                SetThisCustomInput(Event.current.keyCode);
            }
        }
    }

    /// <summary>
    /// While true, the next key press reaching OnGUI is stored as the binding named in inputToSet.
    /// </summary>
    public bool waitingForInput;
    private string inputToSet;
    /// <summary>
    /// Arms rebinding for one action and shows a prompt in its label until a key arrives. An
    /// unknown name still sets waitingForInput, and the next key press then clears it without
    /// saving anything.
    /// </summary>
    public void SetCustomInput(string input)
    {
        waitingForInput = true;
        inputToSet = input;
        switch (input)
        {
            case "forward":
                forwardKeyName.text = "Waiting for input...";
                break;
            case "backward":
                backwardKeyName.text = "Waiting for input...";
                break;
            case "right":
                rightKeyName.text = "Waiting for input...";
                break;
            case "left":
                leftKeyName.text = "Waiting for input...";
                break;
            case "run":
                runKeyName.text = "Waiting for input...";
                break;
            case "jump":
                jumpKeyName.text = "Waiting for input...";
                break;
            case "horn":
                hornKeyName.text = "Waiting for input...";
                break;
            case "use":
                useKeyName.text = "Waiting for input...";
                break;
            case "pause":
                pauseKeyName.text = "Waiting for input...";
                break;
            case "switch":
                switchKeyName.text = "Waiting for input...";
                break;
            case "chat":
                chatKeyName.text = "Waiting for input...";
                break;
            case "inventory":
                inventoryKeyName.text = "Waiting for input...";
                break;
        }
    }

    /// <summary>
    /// Saves the key under the action's CustomInput_ pref and shows its name. The matching field
    /// such as useKey is not changed here, so the live binding follows the saved one only when
    /// Start reads the prefs again; for example, pressing K for "use" stores "K" under
    /// CustomInput_Use.
    /// </summary>
    private void SetThisCustomInput(KeyCode what)
    {
        waitingForInput = false;
        switch (inputToSet)
        {
            case "forward":
                forwardKeyName.text = what.ToString();
                // Makes the rebind button clickable again; the code expects that button to be the
                // label's parent.
                forwardKeyName.transform.parent.GetComponent<Button>().interactable = true;
                PlayerPrefs.SetString("CustomInput_Forward", what.ToString());
                break;
            case "backward":
                backwardKeyName.text = what.ToString();
                backwardKeyName.transform.parent.GetComponent<Button>().interactable = true;
                PlayerPrefs.SetString("CustomInput_Backward", what.ToString());
                break;
            case "right":
                rightKeyName.text = what.ToString();
                rightKeyName.transform.parent.GetComponent<Button>().interactable = true;
                PlayerPrefs.SetString("CustomInput_Right", what.ToString());
                break;
            case "left":
                leftKeyName.text = what.ToString();
                leftKeyName.transform.parent.GetComponent<Button>().interactable = true;
                PlayerPrefs.SetString("CustomInput_Left", what.ToString());
                break;
            case "run":
                runKeyName.text = what.ToString();
                runKeyName.transform.parent.GetComponent<Button>().interactable = true;
                PlayerPrefs.SetString("CustomInput_Run", what.ToString());
                break;
            case "jump":
                jumpKeyName.text = what.ToString();
                jumpKeyName.transform.parent.GetComponent<Button>().interactable = true;
                PlayerPrefs.SetString("CustomInput_Jump", what.ToString());
                break;
            case "horn":
                hornKeyName.text = what.ToString();
                hornKeyName.transform.parent.GetComponent<Button>().interactable = true;
                PlayerPrefs.SetString("CustomInput_Horn", what.ToString());
                break;
            case "use":
                useKeyName.text = what.ToString();
                useKeyName.transform.parent.GetComponent<Button>().interactable = true;
                PlayerPrefs.SetString("CustomInput_Use", what.ToString());
                break;
            case "pause":
                pauseKeyName.text = what.ToString();
                pauseKeyName.transform.parent.GetComponent<Button>().interactable = true;
                PlayerPrefs.SetString("CustomInput_Pause", what.ToString());
                break;
            case "switch":
                switchKeyName.text = what.ToString();
                switchKeyName.transform.parent.GetComponent<Button>().interactable = true;
                PlayerPrefs.SetString("CustomInput_Switch", what.ToString());
                break;
            case "chat":
                chatKeyName.text = what.ToString();
                chatKeyName.transform.parent.GetComponent<Button>().interactable = true;
                PlayerPrefs.SetString("CustomInput_Chat", what.ToString());
                break;
            case "inventory":
                inventoryKeyName.text = what.ToString();
                inventoryKeyName.transform.parent.GetComponent<Button>().interactable = true;
                PlayerPrefs.SetString("CustomInput_Inventory", what.ToString());
                break;
        }
    }

    private WaitForEndOfFrame oneFrame;

    private void Update()
    {
        // Polling is skipped while a KeepThisOnForAFrame pulse runs, so polling cannot reset the
        // pulsed flag to false before other components read it. All other flags are frozen for
        // that time as well.
        if (!overrideUsualInput)
        {
            if (onScreenInput)
            {
                // In a vehicle with touch controls, the direction flags come from
                // ForwardOrBackward and RightOrLeft instead. In touch mode, run, jump and the
                // one-shot flags are never polled and come only from the button methods.
                if (onFootInput)
                {
                    if (walkingJoystick)
                    {
                        // The joystick value must go past 1 or -1; for example, Vertical 1.5 sets
                        // forward, while 0.8 leaves both forward and backward false.
                        forward = walkingJoystick.Vertical > 1;
                        backward = walkingJoystick.Vertical < -1;
                        right = walkingJoystick.Horizontal > 1;
                        left = walkingJoystick.Horizontal < -1;
                    }
                }
            }
            else
            {
                if (!overrideDefaultInput)
                {
                    // 0.2 works as a dead zone: Vertical 0.5 sets forward, 0.1 sets neither, and
                    // -0.3 sets backward.
                    forward = Input.GetAxis("Vertical") > 0.2f;
                    backward = Input.GetAxis("Vertical") < -0.2f;
                    right = Input.GetAxis("Horizontal") > 0.2f;
                    left = Input.GetAxis("Horizontal") < -0.2f;
                    run = Input.GetAxis("Run") > 0.2f;
                    jump = Input.GetButton("Jump");
                    // GetButtonDown is true only in the frame the press starts, so each of these
                    // fires once per press.
                    horn = Input.GetButtonDown("Horn");
                    pause = Input.GetButtonDown("Cancel");
                    use = Input.GetButtonDown("Fire");
                    switchWeapons = Input.GetButtonDown("Switch Weapons");
                    chat = Input.GetButtonDown("Chat");
                    inventory = Input.GetButtonDown("Inventory");
                }
                else
                {
                    // This mirrors the axis branch, with GetKey for held actions and GetKeyDown
                    // for one-shot ones, using the bindings Start loaded.
                    forward = Input.GetKey(forwardKey);
                    backward = Input.GetKey(backwardKey);
                    right = Input.GetKey(rightKey);
                    left = Input.GetKey(leftKey);
                    run = Input.GetKey(runKey);
                    jump = Input.GetKey(jumpKey);
                    horn = Input.GetKeyDown(hornKey);
                    pause = Input.GetKeyDown(pauseKey);
                    use = Input.GetKeyDown(useKey);
                    switchWeapons = Input.GetKeyDown(switchKey);
                    chat = Input.GetKeyDown(chatKey);
                    inventory = Input.GetKeyDown(inventoryKey);
                }
            }
        }
    }

    /// <summary>
    /// Used by touch buttons: 1 means forward, -1 backward, and any other value, such as 0 on
    /// release, clears both, so the two flags are never true together.
    /// </summary>
    public void ForwardOrBackward(int input)
    {
        if (input == 1)
            {
                forward = true;
                backward = false;
            }
            else if (input == -1)
            {
                forward = false;
                backward = true;
            }
            else
            {
                forward = false;
                backward = false;
            }
    }
    /// <summary>
    /// Works like ForwardOrBackward, with 1 for right, -1 for left and anything else clearing both.
    /// </summary>
    public void RightOrLeft(int input)
    {
        if (input == 1)
        {
            right = true;
            left = false;
        }
        else if (input == -1)
        {
            right = false;
            left = true;
        }
        else
        {
            right = false;
            left = false;
        }
    }

    /// <summary>
    /// Each call flips run, so one tap turns running on and the next turns it off.
    /// </summary>
    public void Run()
    {
        run = !run;
    }

    /// <summary>
    /// Drives the jump flag from a touch button: 1 sets it and any other value clears it.
    /// </summary>
    public void Handbrake(int jumpOrNot)
    {
        jump = jumpOrNot == 1;
    }

    /// <summary>
    /// The coroutine runs on this component, so the pulse stops if the object is disabled before it
    /// ends.
    /// </summary>
    public void InputDownForAFrame(string input)
    {
        StartCoroutine(KeepThisOnForAFrame(input));
    }

    /// <summary>
    /// Holds a one-shot flag true until the end of the current frame, then clears it. An
    /// unrecognised name reaches no yield, so overrideUsualInput is set and cleared straight away.
    /// </summary>
    private IEnumerator KeepThisOnForAFrame(string keepWhatOn)
    {
        // Set before the flag so that Update cannot overwrite the pulsed value with a polled
        // false.
        overrideUsualInput = true;
        switch (keepWhatOn)
        {
            case "jump":
                jump = true;
                yield return oneFrame;
                jump = false;
                break;
            case "horn":
                horn = true;
                yield return oneFrame;
                horn = false;
                break;
            case "pause":
                pause = true;
                yield return oneFrame;
                pause = false;
                break;
            case "use":
                use = true;
                yield return oneFrame;
                use = false;
                break;
            case "switch":
                switchWeapons = true;
                yield return oneFrame;
                switchWeapons = false;
                break;
            case "chat":
                chat = true;
                yield return oneFrame;
                chat = false;
                break;
            case "inventory":
                inventory = true;
                yield return oneFrame;
                inventory = false;
                break;
        }

        overrideUsualInput = false;
    }

    /// <summary>
    /// True only while a pulse runs; Update checks it before polling anything.
    /// </summary>
    private bool overrideUsualInput;

    /// <summary>
    /// The show argument picks vehicle or walking controls, and passenger limits the vehicle panel.
    /// With touch controls off, the method only writes a key hint in Level 3.
    /// </summary>
    public void ShowOrHideVehicleInput(bool show, bool passenger)
    {
        if (onScreenInput)
        {
            if (show)
            {
                onFootInput = false;
                walkInput.SetActive(false);
                // Level 3 uses sleepInput in place of carInput for both showing and hiding.
                if (SceneManager.GetActiveScene().name != "Level 3")
                {
                    carInput.SetActive(true);
                }
                else
                {
                    sleepInput.SetActive(true);
                }
            }
            else
            {
                onFootInput = true;
                walkInput.SetActive(true);
                if (SceneManager.GetActiveScene().name != "Level 3")
                {
                    carInput.SetActive(false);
                }
                else
                {
                    sleepInput.SetActive(false);
                }
            }

            // This runs for both show and hide, so the car panel's passenger state is set even
            // while the panel is being hidden. For a passenger, child 0 is hidden and child 1's
            // Button is disabled.
            if (SceneManager.GetActiveScene().name != "Level 3")
            {
                if (passenger)
                {
                    carInput.transform.GetChild(0).gameObject.SetActive(false);
                    carInput.transform.GetChild(1).GetComponent<Button>().interactable = false;
                }
                else
                {
                    carInput.transform.GetChild(0).gameObject.SetActive(true);
                    carInput.transform.GetChild(1).GetComponent<Button>().interactable = true;
                }
            }
        }
        else
        {
            if (SceneManager.GetActiveScene().name == "Level 3")
            {
                // The hint shows the rebound horn and use keys only when overrideDefaultInput is
                // on, and otherwise shows F and E. It is written whether show is true or false.
                UIStuff.actionText.text = $"[{(overrideDefaultInput ? hornKey : KeyCode.F)}] {LangStrings.hintSleepInThisVehicle}\n[{(overrideDefaultInput ? useKey : KeyCode.E)}] {LangStrings.hintGetOutOfTheVehicle}";
            }
        }
    }
}
