/*
 * Posts a player report form with reporter, suspect, the reason set earlier through ForWhat, and
 * the game name. SendPlayerReport reads the suspect's name from the UI, refuses self-reports and
 * banned accounts, then starts StartPlayerReport. That coroutine shows a loading panel, turns the
 * server's text reply into a notification or error, and retries failed requests after one second.
 * A run that ends without retrying deactivates this object.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Networking;

public class ReportPlayer : MonoBehaviour
{
    [SerializeField] private string gameName;
    private string reportForWhat;
    private string suspectUsername;
    UnityWebRequest currentWebRequest;
    WWWForm currentForm;
    /// <summary>
    /// Counts failures across the chained retry coroutines; reset on success or when giving up.
    /// </summary>
    int retries;
    WaitForSeconds oneSecWait;

    void Start()
    {
        oneSecWait = new WaitForSeconds(1f);
    }

    public void ForWhat(string forWhat)
    {
        reportForWhat = forWhat;
    }

    public void SendPlayerReport()
    {
        // Sibling 2 of the parent holds the suspect's name, and sibling 6 is the Button disabled
        // on a self-report.
        suspectUsername = transform.parent.GetChild(2).GetComponent<Text>().text;

        if(suspectUsername == AccountInfo.username)
        {
            transform.parent.GetChild(6).GetComponent<Button>().interactable = false;
            UIStuff.ShowNotification(LangStrings.errorSelfReport);
        }
        else if (!string.IsNullOrEmpty(AccountInfo.banned))
        {
            UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
        }
        else
        {
            StartCoroutine(StartPlayerReport());
        }
    }

    IEnumerator StartPlayerReport()
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Sending Report...";

        currentForm = new WWWForm();
        currentForm.AddField("reporter_username", AccountInfo.username);
        currentForm.AddField("suspect_username", suspectUsername);
        currentForm.AddField("for_what", reportForWhat);
        currentForm.AddField("game_name", gameName);
        currentForm.AddField("token", "YOUR_REPORT_TOKEN");

        using (currentWebRequest = UnityWebRequest.Post("https://reports.example/id/player-report.php", currentForm))
        {
            yield return currentWebRequest.SendWebRequest();

            yield return new WaitUntil(() => currentWebRequest.isDone);

            if (currentWebRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;

                // The reply is plain text. Both known failure strings, and any reply lacking
                // "Success!", show the generic error; only the last case also logs the raw reply.
                switch (currentWebRequest.downloadHandler.text)
                {
                    case "Error 404: Page Not Found!":
                        UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                    break;

                    case "Failed to send report!":
                        UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                    break;

                    default:
                        if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                        {
                            UIStuff.ShowNotification(LangStrings.notifReportSent);
                        }
                        else
                        {
                            UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                            Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                        }
                    break;
                }
            }
            else
            {
                Debug.LogError("Request was not successful!");
                // retries is 0 on the first failure, so the twelfth straight failure is the one
                // that gives up.
                if (retries > 10)
                {
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                    UIStuff.ReportUWRError(currentWebRequest);
                    retries = 0;
                }
                else
                {
                    retries++;
                    UIStuff.loadingPanel.SetActive(true);
                    UIStuff.loadingState.text = "Failed to connect. Retrying...";
                    yield return oneSecWait;
                    // Each retry runs in a new coroutine and this one stops, so the deactivation
                    // below happens only in the last coroutine.
                    StartCoroutine(StartPlayerReport());
                    yield break;
                }
            }
        }

        gameObject.SetActive(false);
    }
}
