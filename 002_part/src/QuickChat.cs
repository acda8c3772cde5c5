/*
 * Sends preset chat lines whose texts can be customised and are stored in PlayerPrefs under "Quick
 * Chat " plus the index. Sending copies the text into the chat field, submits it through
 * ChatInputFieldBehavior and locks further sends for ten seconds. Update counts that cooldown down
 * and hides the lock overlay once it ends.
 */
using UnityEngine;
using RTLTMPro;
using TMPro;
using UnityEngine.UI;
using FiveMinuteChat.UI;

public class QuickChat : MonoBehaviour
{
    [SerializeField] RTLTextMeshPro[] quickChatTexts;
    [SerializeField] TMP_InputField[] quickChatFields;
    [SerializeField] TMP_InputField chatField;
    [SerializeField] GameObject lockOverlay;
    [SerializeField] Text cooldownText;
    /// <summary>
    /// Seconds left before another send is allowed; zero or below means ready.
    /// </summary>
    float cooldownTimer;

    void Start()
    {
        for(int a = 0; a < quickChatTexts.Length; a++)
        {
            if(PlayerPrefs.HasKey("Quick Chat " + a))
            {
                quickChatTexts[a].text = PlayerPrefs.GetString("Quick Chat " + a); 
            }
        }
    }

    void Update()
    {
        if(cooldownTimer > 0f)
        {
            cooldownTimer -= Time.deltaTime;
            cooldownText.text = "Cooldown\n" + cooldownTimer.ToString("N2");
        }
        else
        {
            if(lockOverlay.activeInHierarchy)
            {
                lockOverlay.SetActive(false);
            }
        }
    }

    public void SendQuickChat(int which)
    {
        if(cooldownTimer <= 0f)
        {
            chatField.text = quickChatTexts[which].text;
            FindObjectOfType<ChatInputFieldBehavior>().Submit();
            cooldownTimer = 10f;
            lockOverlay.SetActive(true);
            transform.GetChild(0).gameObject.SetActive(false);
        }
    }

    public void SaveCustomQuickChat(int which)
    {
        // Blank input is ignored, so the previously saved text stays.
        if(!string.IsNullOrEmpty(quickChatFields[which].text))
        {
            quickChatTexts[which].text = quickChatFields[which].text;
            PlayerPrefs.SetString("Quick Chat " + which, quickChatFields[which].text);
        }
    }
}
