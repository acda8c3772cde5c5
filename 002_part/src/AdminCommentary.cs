/*
 * Lets an account of rank "A" write a comment about another player's avatar and post it to the
 * server. OnEnable builds the allowed-character list and the retry wait. SendComment validates the
 * input text and then starts StartSendComment, which posts the comment with the commentee fields;
 * other code must set those fields before sending. On success the comment is copied into the
 * AvatarShowcase and this panel closes. Network failures retry the post after a one-second wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class AdminCommentary : MonoBehaviour
{
    [SerializeField] private TMP_InputField comment;
    [SerializeField] private TMP_Text characterCount;
    [HideInInspector] public string commentee;
    [HideInInspector] public string commenteeID;
    [HideInInspector] public string avatarURL;
    /// <summary>
    /// Whitelist of ASCII letters, digits, space and a fixed set of punctuation, filled in
    /// OnEnable.
    /// </summary>
    private List<char> allowedEnglishCharacters = new List<char>();
    WaitForSeconds oneSecWait;
    /// <summary>
    /// Count of failed posts, shared by restarted coroutines; it is reset on a server reply or when
    /// sending gives up.
    /// </summary>
    int retries;

    UnityWebRequest currentWebRequest;
    WWWForm currentForm;


    /// <summary>
    /// The list is filled on every enable and must be ready before SendComment, since an empty list
    /// would reject every character.
    /// </summary>
    void OnEnable()
    {
        oneSecWait = new WaitForSeconds(1.0f);

        allowedEnglishCharacters.Add('A');
        allowedEnglishCharacters.Add('B');
        allowedEnglishCharacters.Add('C');
        allowedEnglishCharacters.Add('D');
        allowedEnglishCharacters.Add('E');
        allowedEnglishCharacters.Add('F');
        allowedEnglishCharacters.Add('G');
        allowedEnglishCharacters.Add('H');
        allowedEnglishCharacters.Add('I');
        allowedEnglishCharacters.Add('J');
        allowedEnglishCharacters.Add('K');
        allowedEnglishCharacters.Add('L');
        allowedEnglishCharacters.Add('M');
        allowedEnglishCharacters.Add('N');
        allowedEnglishCharacters.Add('O');
        allowedEnglishCharacters.Add('P');
        allowedEnglishCharacters.Add('Q');
        allowedEnglishCharacters.Add('R');
        allowedEnglishCharacters.Add('S');
        allowedEnglishCharacters.Add('T');
        allowedEnglishCharacters.Add('U');
        allowedEnglishCharacters.Add('V');
        allowedEnglishCharacters.Add('W');
        allowedEnglishCharacters.Add('X');
        allowedEnglishCharacters.Add('Y');
        allowedEnglishCharacters.Add('Z');
        allowedEnglishCharacters.Add('a');
        allowedEnglishCharacters.Add('b');
        allowedEnglishCharacters.Add('c');
        allowedEnglishCharacters.Add('d');
        allowedEnglishCharacters.Add('e');
        allowedEnglishCharacters.Add('f');
        allowedEnglishCharacters.Add('g');
        allowedEnglishCharacters.Add('h');
        allowedEnglishCharacters.Add('i');
        allowedEnglishCharacters.Add('j');
        allowedEnglishCharacters.Add('k');
        allowedEnglishCharacters.Add('l');
        allowedEnglishCharacters.Add('m');
        allowedEnglishCharacters.Add('n');
        allowedEnglishCharacters.Add('o');
        allowedEnglishCharacters.Add('p');
        allowedEnglishCharacters.Add('q');
        allowedEnglishCharacters.Add('r');
        allowedEnglishCharacters.Add('s');
        allowedEnglishCharacters.Add('t');
        allowedEnglishCharacters.Add('u');
        allowedEnglishCharacters.Add('v');
        allowedEnglishCharacters.Add('w');
        allowedEnglishCharacters.Add('x');
        allowedEnglishCharacters.Add('y');
        allowedEnglishCharacters.Add('z');
        allowedEnglishCharacters.Add('1');
        allowedEnglishCharacters.Add('2');
        allowedEnglishCharacters.Add('3');
        allowedEnglishCharacters.Add('4');
        allowedEnglishCharacters.Add('5');
        allowedEnglishCharacters.Add('6');
        allowedEnglishCharacters.Add('7');
        allowedEnglishCharacters.Add('8');
        allowedEnglishCharacters.Add('9');
        allowedEnglishCharacters.Add('0');
        allowedEnglishCharacters.Add('!');
        allowedEnglishCharacters.Add('@');
        allowedEnglishCharacters.Add('#');
        allowedEnglishCharacters.Add('$');
        allowedEnglishCharacters.Add('%');
        allowedEnglishCharacters.Add('^');
        allowedEnglishCharacters.Add('-');
        allowedEnglishCharacters.Add('+');
        allowedEnglishCharacters.Add('_');
        allowedEnglishCharacters.Add('=');
        allowedEnglishCharacters.Add('(');
        allowedEnglishCharacters.Add(')');
        allowedEnglishCharacters.Add('[');
        allowedEnglishCharacters.Add(']');
        allowedEnglishCharacters.Add('/');
        allowedEnglishCharacters.Add(':');
        allowedEnglishCharacters.Add(';');
        allowedEnglishCharacters.Add(',');
        allowedEnglishCharacters.Add('.');
        allowedEnglishCharacters.Add('\'');
        allowedEnglishCharacters.Add(' ');
        allowedEnglishCharacters.Add('?');
    }
    /// <summary>
    /// Shows the length against 500 only as a label; the length is not limited by this method.
    /// </summary>
    public void UpdateCharacterCount()
    {
        characterCount.text = comment.text.Length.ToString() + "/500";
    }

    /// <summary>
    /// Checks run in order: characters, then empty, then length, then rank. The first failing check
    /// shows a message and stops, and the three text checks also hide the loading panel.
    /// </summary>
    public void SendComment()
    {
        string commentText = comment.text;

        //Illegal character checks
        for (int b = 0; b < commentText.Length; b++)
        {
            char s = commentText[b];

            // Any character outside the whitelist, including accented letters or line breaks,
            // rejects the whole comment; the message names the first such character.
            if (allowedEnglishCharacters.Contains(s))
            {
                continue;
            }

            UIStuff.ShowNotification("<color=red>ERROR</color>: Comment contains illegal character: <color=yellow>" + s + "</color>");
            UIStuff.loadingPanel.SetActive(false);
            return;
        }

        if (comment.text == "")
        {
            UIStuff.ShowNotification("Enter a comment first!");
            UIStuff.loadingPanel.SetActive(false);
            return;
        }

        // Comments of 1 or 2 characters are rejected, so 3 is the shortest length accepted.
        if (comment.text != "" && comment.text.Length <= 2)
        {
            UIStuff.ShowNotification("<color=red>ERROR</color>: Comment is too short! Must be greater than 2 characters.");
            UIStuff.loadingPanel.SetActive(false);
            return;
        }

        //Admin check
        if (AccountInfo.rank != "A")
        {
            UIStuff.ShowError("Catastrophic Error", "Unknown fatal error occured. Please restart the game.");
            return;
        }

        StartCoroutine(StartSendComment());
    }

    /// <summary>
    /// Posts the admin id, the commentee name, id and avatar URL, and the comment, then handles the
    /// reply in the same way as the other uploads.
    /// </summary>
    private IEnumerator StartSendComment()
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Sending Comment...";

        currentForm = new WWWForm();
        currentForm.AddField("admin_id", AccountInfo.id);
        currentForm.AddField("commentee", commentee);
        currentForm.AddField("commentee_id", commenteeID);
        currentForm.AddField("avatar_url", avatarURL);
        // The title "Written by <username> on <short date>" and the comment body are sent as one
        // field joined by '&'; the same title is shown locally on success.
        currentForm.AddField("commentary", "Written by " + AccountInfo.username + " on " + DateTime.Today.ToString("d") + "&" + comment.text);
        currentForm.AddField("token", "YOUR_APP_TOKEN");

        using (currentWebRequest = UnityWebRequest.Post("https://studio.example/lore/avatar-commentary.php", currentForm))
        {
            yield return currentWebRequest.SendWebRequest();

            yield return new WaitUntil(() => currentWebRequest.isDone);

            if (currentWebRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;

                if (currentWebRequest.downloadHandler.text == "Error 404: Page Not Found!")
                {
                    UIStuff.ShowError("Unexpected Error", "An unexpected error has occured! Please update your game or contact the developer at contact@studio.example");
                }
                else if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                {
                    UIStuff.ShowNotification("Success! Check the Discord Server for confirmation.");

                    // The true argument lets FindObjectOfType also find an inactive
                    // AvatarShowcase.
                    FindObjectOfType<AvatarShowcase>(true).commentaryTitleShowcase.text = "Written by " + AccountInfo.username + " on " + DateTime.Today.ToString("d");
                    FindObjectOfType<AvatarShowcase>(true).commentaryShowcase.text = comment.text;

                    // The panel closes only on success, so after an error the typed text is still
                    // there for another attempt.
                    gameObject.SetActive(false);
                }
                else
                {
                    UIStuff.ShowError("Unknown Error", "Failed to send the comment due to an unknown error! Please contact the developer at contact@studio.example");
                    Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                }
            }
            else
            {
                // Sending gives up only once retries exceeds 10, so up to twelve posts are made in
                // total.
                if (retries > 10)
                {
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification("<color=red>ERROR</color>: Failed to send comment after 10 tries!");
                    UIStuff.ReportUWRError(currentWebRequest);
                    retries = 0;
                }
                else
                {
                    retries++;
                    yield return oneSecWait;
                    StartCoroutine(StartSendComment());
                }
            }
        }
    }
}
