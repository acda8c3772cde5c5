/*
 * Keeps the scene's UI pieces and post-processing overrides and reaches them through static
 * members. Awake stores the instance in code, and every static member goes through code. They
 * therefore work only after a UIStuff has awoken, and they use the last one to do so. Besides
 * lookups, the class shows notifications, errors and one yes/no prompt at a time. It also picks
 * the font for the current locale, logs failed web requests and fades the screen in from black.
 */
using System;
using TMPro;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering.Universal;

/// <summary>
/// The scene's UI hub. The instance registers itself as code when the scene starts, and the
/// static members reach the scene's UI through it.
/// </summary>
public class UIStuff : MonoBehaviour
{
    /// <summary>
    /// Null until an Awake runs; every static member below dereferences it and throws before then.
    /// </summary>
    public static UIStuff code;

    [SerializeField] GameObject _loadingPanel, _backpackPanel, _emotePanel, _errorPanel, _winPanel, _gameReadyText, _chat, _yesNoPanel;
    [SerializeField] TMP_Text _loadingState, _actionText, _speedometer, _errorTitle, _errorMessage, _yesNoTitle, _yesNoMessage, _notificationPrefab;
    [SerializeField] RTLTextMeshPro _playersListText;
    [SerializeField] Transform _leaderboard, _notifications;
    [SerializeField] Image _fade;
    [SerializeField] AudioSource _heartBeat;
    [SerializeField] Vignette _vignette;
    [SerializeField] LensDistortion _lensDistortion;
    [SerializeField] LiftGammaGain _colorGrading;
    [SerializeField] Animator _eyeAnimator;
    [SerializeField] TMP_FontAsset englishFont, persianFont;

    /// <summary>
    /// Each property reads code at call time, so after a scene change it returns the new scene's
    /// objects.
    /// </summary>
    public static GameObject loadingPanel { get { return code._loadingPanel; } }
    public static TMP_Text loadingState { get { return code._loadingState; } }
    public static TMP_Text actionText { get { return code._actionText; } }
    public static GameObject backpackPanel { get { return code._backpackPanel; } }
    public static GameObject emotePanel { get { return code._emotePanel; } }
    public static Transform leaderboard { get { return code._leaderboard; } }
    public static RTLTextMeshPro playersListText { get { return code._playersListText; } }
    public static TMP_Text speedometer { get { return code._speedometer; } }
    public static GameObject errorPanel { get { return code._errorPanel; } }
    public static GameObject winPanel { get { return code._winPanel; } }
    public static GameObject gameReadyText { get { return code._gameReadyText; } }
    public static GameObject chat { get { return code._chat; } }
    public static Image fade { get { return code._fade; } }
    public static AudioSource heartBeat { get { return code._heartBeat; } }
    public static Vignette vignette { get { return code._vignette; } }
    public static LensDistortion lensDistortion { get { return code._lensDistortion; } }
    public static LiftGammaGain colorGrading { get { return code._colorGrading; } }
    public static Animator eyeAnimator { get { return code._eyeAnimator; } }

    /// <summary>
    /// Holds the action of the open prompt; only one prompt's action is held at a time.
    /// </summary>
    Action onYes;

    void Awake()
    {
        code = this;
        // Also publishes the InputManager that ControllerKCC.OnInput reads; passing true finds it
        // even on an inactive object.
        CommonVars.inputManager = FindObjectOfType<InputManager>(true);
    }

    /// <summary>
    /// Adds a line to the notification list; it goes away by itself after five seconds.
    /// </summary>
    public static void ShowNotification(string text)
    {
        // The copy is parented under the notifications container and turned on, because it is
        // copied from a template in the scene.
        TMP_Text notification = Instantiate(code._notificationPrefab, code._notifications);
        notification.text = text;
        notification.gameObject.SetActive(true);
        // The delayed Destroy is what removes the notification after five seconds; nothing else
        // clears the list.
        Destroy(notification.gameObject, 5);
    }

    public static void ShowError(string title, string message)
    {
        code._errorTitle.text = title;
        code._errorMessage.text = message;
        code._errorPanel.SetActive(true);
    }

    /// <summary>
    /// The action runs only when the player answers yes.
    /// </summary>
    public static void ShowYesNoPanel(string title, string message, Action onYes)
    {
        code._yesNoTitle.text = title;
        code._yesNoMessage.text = message;
        // A new prompt replaces the action of one still open, so the earlier action never runs.
        code.onYes = onYes;
        code._yesNoPanel.SetActive(true);
    }

    public void Yes()
    {
        _yesNoPanel.SetActive(false);
        // The action is taken and cleared before it runs. An action that opens a new prompt
        // therefore keeps that prompt's action, and a second Yes cannot run the first action
        // again.
        Action action = onYes;
        onYes = null;
        action?.Invoke();
    }

    public void No()
    {
        _yesNoPanel.SetActive(false);
        // Dropping the action without running it is the only effect besides closing the panel.
        onYes = null;
    }

    /// <summary>
    /// Persian needs its own font and, where the text allows it, right-to-left layout.
    /// </summary>
    public static void SetCorrectFontFor(TMP_Text text, bool rightToLeft = true)
    {
        // Only the exact locale name "Persian (fa)" counts; every other locale gets the English
        // font and left-to-right text.
        bool persian = LocalizationSettings.SelectedLocale.LocaleName == "Persian (fa)";
        text.font = persian ? code.persianFont : code.englishFont;
        // Passing false keeps Persian text left to right, for fields where right-to-left layout
        // does not suit.
        text.isRightToLeftText = persian && rightToLeft;
    }

    public static void ReportUWRError(UnityWebRequest request)
    {
        // Only writes to the log; the player sees nothing.
        Debug.LogError("Web request failed: " + request.result + " " + request.error);
    }

    public void FadeIn()
    {
        // The screen is set fully black first, so the one-second tween always starts from black,
        // whatever the fade showed before.
        _fade.color = Color.black;
        _fade.gameObject.LeanColor(Color.clear, 1);
    }

    /// <summary>
    /// Closes the panels that belong to walking around.
    /// </summary>
    public void Hide()
    {
        // Only these two panels close; chat, errors and prompts stay as they are.
        _backpackPanel.SetActive(false);
        _emotePanel.SetActive(false);
    }
}
