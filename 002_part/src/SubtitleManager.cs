/*
 * Shows a numbered subtitle sequence line by line on a text label, replaying its animation for
 * each line and waiting real time between lines. ShowSub resets the shared index and restarts the
 * chain. Each ShowSubtitle step shows one line and then starts the next step, which becomes the
 * new currentSubs.
 */
using RTLTMPro;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class SubtitleManager : MonoBehaviour
{
    [SerializeField] private RTLTextMeshPro dialogue;
    [SerializeField] private Animation dialogueAnimator;
    bool CanShowSubtitle = true;

    public Subtitle[] subs;
    [SerializeField] Color subColor;
    [SerializeField] int subIndex = 0;
    Coroutine currentSubs;
    int index = 0;
    private void OnEnable()
    {
        CanShowSubtitle = PlayerPrefs.GetInt("SubOFF") != 1;
        // A do-nothing coroutine gives ShowSub a handle to stop before any subtitle has run.
        currentSubs = StartCoroutine(DummyCo());
    }
    IEnumerator DummyCo() { yield return null; }
    public void ShowSub(int subNum)
    {
        UIStuff.SetCorrectFontFor(dialogue, false);
        if (CanShowSubtitle)
        {
            index = 0;
            StopCoroutine(currentSubs);
            currentSubs = StartCoroutine(ShowSubtitle(subNum));
        }
    }
    public void GoToNextSub()
    {
        ShowSub(subIndex);
        subIndex++;
    }
    IEnumerator ShowSubtitle(int subNumber)
    {
        dialogueAnimator.Stop();
        yield return null;
        dialogue.text = subs[subNumber].dialogue[index].IsEmpty ? "" : subs[subNumber].dialogue[index].GetLocalizedString();
        dialogueAnimator.Play(PlayMode.StopAll);
        // The wait uses real time, so lines keep advancing while timeScale is below 1.
        yield return new WaitForSecondsRealtime(subs[subNumber].wait[index]);
        index++;
        // Example: with three lines, index 0, 1 and 2 are shown; at index 3 the chain ends.
        if (index < subs[subNumber].dialogue.Length) currentSubs = StartCoroutine(ShowSubtitle(subNumber));
    }
    private void Update()
    {
        if (Time.timeScale < 1)
        {
            dialogueAnimator.Stop();
            dialogue.color = subColor;
        }
    }
}
