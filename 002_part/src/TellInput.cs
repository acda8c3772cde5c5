/*
 * Shows each pressed key's name in a text label: the first press replaces the text and later
 * presses are appended after a dash, so A then B gives "A - B".
 */
using UnityEngine;
using UnityEngine.UI;

public class TellInput : MonoBehaviour
{
    [SerializeField] Text what;
    bool notFirstTime;
    void OnGUI()
    {
        if (Input.anyKeyDown && Event.current.type == EventType.KeyDown)
        {
            if (Event.current.keyCode.ToString() != "None")
            {
                if (notFirstTime) what.text += " - " + Event.current.keyCode.ToString();
                else
                {
                    what.text = Event.current.keyCode.ToString();
                    notFirstTime = true;
                }
            }
        }
    }
}
