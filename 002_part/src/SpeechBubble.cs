/*
 * Shows a text bubble for seven seconds each time Say is called. A newer call replaces the text
 * and restarts the timer.
 */
using System.Collections;
using RTLTMPro;
using UnityEngine;

public class SpeechBubble : MonoBehaviour
{
    [SerializeField]
    GameObject speechBubble;
    [SerializeField]
    RTLTextMeshPro speech;
    /// <summary>
    /// A single WaitForSeconds instance is reused by every SayIt.
    /// </summary>
    WaitForSeconds speechTimer;
    Coroutine speechCoroutine;

    // Start is called before the first frame update
    void Start()
    {
        speechTimer = new WaitForSeconds(7f);
        // This gives speechCoroutine a value from the start. It ends after one frame, and Say
        // stops it whether or not it has finished.
        speechCoroutine = StartCoroutine(dummyIE());
    }

    public void Say(string what)
    {
        // Stopping the earlier SayIt keeps its timer from hiding the newer text early.
        if (speechCoroutine != null)
        {
            StopCoroutine(speechCoroutine);
        }
        speechCoroutine = StartCoroutine(SayIt(what));
    }

    IEnumerator SayIt(string what)
    {
        speech.text = what;
        speechBubble.SetActive(true);
        yield return speechTimer;
        speechBubble.SetActive(false);
    }

    IEnumerator dummyIE()
    {
        yield return null;
    }
}
