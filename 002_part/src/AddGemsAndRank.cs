/*
 * Turns the local player's end-of-match score and health into a chip payout and, for numeric
 * ranks, rank points, then shows them on the payout panel and uploads the result. UploadProgress
 * reads CommonVars.ourPlayer, changes AccountInfo.chips and AccountInfo.rankRaw in place, and
 * starts the UploadGemsAndRank coroutine. That coroutine posts chips, rank, level and an inventory
 * string, and retries on network failure. Update animates the rank slider from the old rankRaw
 * toward the new one once UploadProgress has set animateRank. UploadProgress must run first,
 * because it creates the one-second wait that the retry path yields on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fusion;
using UnityEngine.UI;
using TMPro;
using RTLTMPro;
using Fusion.Addons.SimpleKCC;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class AddGemsAndRank : MonoBehaviour
{
    [SerializeField] private RTLTextMeshPro payoutText;
    [SerializeField] private Text prevRank;
    [SerializeField] private Text nextRank;
    [SerializeField] private Slider rankSlider;

    /// <summary>
    /// Player hp captured when UploadProgress starts; it picks the payout multiplier and also
    /// scales the rank points.
    /// </summary>
    [HideInInspector]
    public float health;
    [HideInInspector]
    public int collectedGems;
    /// <summary>
    /// Payout sentence without the rank part; Update appends the animated rank progress to it every
    /// frame.
    /// </summary>
    string payoutBase;

    /// <summary>
    /// Rank points the slider shows; it starts at the old rankRaw and Update raises it until it
    /// passes the new rankRaw.
    /// </summary>
    public float animatedRank;
    UnityWebRequest currentWebRequest;
    WWWForm currentForm;
    /// <summary>
    /// Counts consecutive failed uploads across restarted coroutines; it is reset to 0 on any
    /// server reply or when the upload gives up.
    /// </summary>
    int retries;
    WaitForSeconds oneSecWait;
    /// <summary>
    /// Set only on the numeric-rank path, so Update never animates after a zero score or for letter
    /// ranks.
    /// </summary>
    bool animateRank;
    public void UploadProgress(bool skippingWinPanel)
    {
        UIStuff.SetCorrectFontFor(payoutText, false);

        oneSecWait = new WaitForSeconds(1.0f);

        health = CommonVars.ourPlayer.hp;

        // With no score, nothing is credited and the rank UI is hidden, but progress is still
        // uploaded: letter ranks send AccountInfo.rank and numeric ranks send the unchanged
        // rankRaw.
        if (CommonVars.ourPlayer.score == 0)
        {
            payoutText.text = LangStrings.payoutDidntGetAnything;
            rankSlider.gameObject.SetActive(false);
            nextRank.enabled = false;
            prevRank.enabled = false;

            if (AccountInfo.rank == "A" || AccountInfo.rank == "VIP" || AccountInfo.rank == "ART" || AccountInfo.rank == "PRO" || AccountInfo.rank == "$")
            {
                StartCoroutine(UploadGemsAndRank(false, skippingWinPanel));
            }
            else
            {
                StartCoroutine(UploadGemsAndRank(true, skippingWinPanel));
            }
            return;
        }

        collectedGems = CommonVars.ourPlayer.score;

        // These rank values are not numbers, so rank points are skipped; only chips are paid and
        // the rank string itself is uploaded.
        if (AccountInfo.rank == "A" || AccountInfo.rank == "VIP" || AccountInfo.rank == "ART" || AccountInfo.rank == "PRO" || AccountInfo.rank == "$")
        {
            rankSlider.gameObject.SetActive(false);

            // Health multiplier: below 75 keeps the score, 75 up to just under 98 doubles it, and
            // 98 or more triples it. For example, score 10 at 80 hp gives 20.
            if (health < 75)
                payoutBase = LangStrings.payoutYouGot + collectedGems.ToString() + LangStrings.payoutChips + LangStrings.payoutX1Chips;
            else if (health < 98)
            {
                collectedGems *= 2;
                payoutBase = LangStrings.payoutYouGot + collectedGems.ToString() + LangStrings.payoutChips + LangStrings.payoutX2Chips;
            }
            else
            {
                collectedGems *= 3;
                payoutBase = LangStrings.payoutYouGot + collectedGems.ToString() + LangStrings.payoutChips + LangStrings.payoutX3Chips;
            }


            payoutText.text = payoutBase + LangStrings.payoutDontNeedRank;

            // The displayed amount is not capped, but at most 2000 chips are added to the account
            // per match.
            if(collectedGems > 2000)
            {
                AccountInfo.chips += 2000;
            }
            else
            {
                AccountInfo.chips += collectedGems;
            }

            StartCoroutine(UploadGemsAndRank(false, skippingWinPanel));
            return;
        }

        if (health < 75)
            payoutBase = LangStrings.payoutYouGot + collectedGems.ToString() + LangStrings.payoutChips + LangStrings.payoutX1Chips;
        else if (health < 98)
        {
            collectedGems *= 2;
            payoutBase = LangStrings.payoutYouGot + collectedGems.ToString() + LangStrings.payoutChips + LangStrings.payoutX2Chips;
        }
        else
        {
            collectedGems *= 3;
            payoutBase = LangStrings.payoutYouGot + collectedGems.ToString() + LangStrings.payoutChips + LangStrings.payoutX3Chips;
        }

        if (collectedGems > 2000)
        {
            AccountInfo.chips += 2000;
        }
        else
        {
            AccountInfo.chips += collectedGems;
        }

        // Keeps the pre-boost value so the slider can animate from it.
        animatedRank = AccountInfo.rankRaw;

        // The rank multiplier is 3 while the level floor(rankRaw/1000) is 0 or 1, where Max keeps
        // level 0 from dividing by zero. From level 2 up it is 1, since 3/2 floors to 1. Example:
        // hp 80, 20 gems and rankRaw 1500 give 80*20*3 = 4800.
        int extraRankBoost = (int)Mathf.Floor(health) * collectedGems * (Mathf.Floor(AccountInfo.rankRaw / 1000) < 3 ? (int)Mathf.Floor(3 / Mathf.Max(1, Mathf.Floor(AccountInfo.rankRaw / 1000))) : 1);


        // Half the boost is added, capped at 100000 points; the example above adds 2400, taking
        // rankRaw from 1500 to 3900.
        if (extraRankBoost / 2 > 100000)
        {
            AccountInfo.rankRaw += 100000;
        }
        else
        {
            AccountInfo.rankRaw += (int)Mathf.Floor(extraRankBoost / 2);
        }

        // The rank level is the thousands part of rankRaw, so 3900 becomes "3"; numeric ranks must
        // stay parseable for the int.Parse below.
        AccountInfo.rank = Mathf.Floor(AccountInfo.rankRaw / 1000).ToString();

        // The slider shows progress inside the current thousand, starting from the old value.
        rankSlider.value = animatedRank % 1000;

        // Both labels use the new rank level, so the bar spans the level just reached and the one
        // after it.
        prevRank.text = AccountInfo.rank;

        int nextRankNumber = int.Parse(AccountInfo.rank);
        nextRankNumber++;

        nextRank.text = nextRankNumber.ToString();

        animateRank = true;

        StartCoroutine(UploadGemsAndRank(true, skippingWinPanel));
    }


    /// <summary>
    /// Shows the loading panel, serialises the inventory, posts it with chips, rank and level, then
    /// acts on the plain-text reply. uploadRank chooses the numeric rankRaw over the rank string,
    /// and skipWinPanel starts a public game after a successful upload.
    /// </summary>
    IEnumerator UploadGemsAndRank(bool uploadRank, bool skipWinPanel)
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Uploading Progress...";

        InventoryUtil playerInv = CommonVars.ourPlayer ? CommonVars.ourPlayer.gameObject.GetComponent<InventoryUtil>() : null;
        // The inventory is six '&'-separated values: battery rounded up, squirt gun count, almond
        // water, greasy marshmallows, health kits and hp rounded up. Without a player or
        // InventoryUtil, the stored AccountInfo.inventory is resent.
        string inv = !playerInv ? AccountInfo.inventory : Mathf.Ceil(playerInv.flashlightBattery).ToString() + "&" + playerInv.weapons.Get(Items.SquirtGun).ToString() + "&" + playerInv.items.Get(Items.AlmondWater).ToString() + "&" + playerInv.items.Get(Items.GreasyMarshmallows).ToString() + "&" + playerInv.items.Get(Items.HealthKit).ToString() + "&" + Mathf.Ceil(CommonVars.ourPlayer.hp).ToString();
        AccountInfo.inventory = inv;

        currentForm = new WWWForm();
        currentForm.AddField("id", AccountInfo.id);
        currentForm.AddField("chips", AccountInfo.chips);

        if (uploadRank)
        {
            currentForm.AddField("rank", AccountInfo.rankRaw.ToString());
        }
        else
        {
            currentForm.AddField("rank", AccountInfo.rank);
        }

        currentForm.AddField("level", CommonVars.nextLevel);
        currentForm.AddField("inventory", inv);
        currentForm.AddField("token", "YOUR_APP_TOKEN");

        using (currentWebRequest = UnityWebRequest.Post("https://studio.example/lore/progress.php", currentForm))
        {
            yield return currentWebRequest.SendWebRequest();
            yield return new WaitUntil(() => currentWebRequest.isDone);

            if (currentWebRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;

                // Replies are matched as exact strings, except success, which only needs to
                // contain "Success!".
                if (currentWebRequest.downloadHandler.text == "Error 404: Page Not Found!")
                {
                    UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                }
                else if (currentWebRequest.downloadHandler.text == "Username does not exist!")
                {
                    UIStuff.ShowNotification(LangStrings.errorUsernameDoesntExist);
                }
                else if (currentWebRequest.downloadHandler.text == "Logged out!")
                {
                    UIStuff.ShowError(LangStrings.errorLoggedOutTitle, LangStrings.errorLoggedOutMessage);
                    // Replaces the password auth parameter kept in AccountInfo.authValues.
                    AccountInfo.authValues.AddAuthParameter("password", "wrong");                 
                }
                else if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                {
                    UIStuff.ShowNotification(LangStrings.notifProgressUploadedSuccessfully);

                    if (skipWinPanel)
                    {
                        UICaller stupidss = FindObjectOfType<UICaller>();
                        stupidss.PlayPublicGame();
                    }

                }
                else
                {
                    UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                    Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                }
            }
            else
            {
                // Each failure restarts the coroutine after one second. retries is checked before
                // it is incremented, so the upload gives up on the sixth failed attempt.
                if (retries > 4)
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
                    StartCoroutine(UploadGemsAndRank(uploadRank, skipWinPanel));
                }
            }
        }
    }

    /// <summary>
    /// Runs only while a network runner exists and after a numeric-rank payout. It raises
    /// animatedRank by 700 points per second until it reaches rankRaw, so the 2400-point example
    /// takes about 3.4 seconds. The modulo wraps the slider to 0 at each thousand, while the label
    /// shows the already updated rank level.
    /// </summary>
    private void Update()
    {
        if (CommonVars.netRunner && animateRank)
        {
            if (animatedRank < AccountInfo.rankRaw)
            {
                animatedRank += Time.deltaTime * 700f;

                rankSlider.value = animatedRank % 1000;

                payoutText.text = payoutBase + LangStrings.payoutRank + AccountInfo.rank + " (" + rankSlider.value.ToString("N0") + " / 1,000)\n" + LangStrings.payoutMoreHPMoreRank;
            }
        }
    }
}
