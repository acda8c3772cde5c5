/*
 * Shows a screensaver object after a period with no key press or mouse movement, and hides it on
 * any input. The idle time in seconds comes from the "ScreensaverTime" PlayerPrefs int, is 120 by
 * default, and 0 turns the feature off.
 */
using UnityEngine;

public class Screensaver : MonoBehaviour
{
    [SerializeField] GameObject screensaver;
    float waitTime = 120f;
    float timer;
    bool screensaverEnabled;

    public void Start()
    {
        screensaver.SetActive(false);
        
        if(PlayerPrefs.HasKey("ScreensaverTime"))
        {
            waitTime = PlayerPrefs.GetInt("ScreensaverTime");
        }

        if(waitTime == 0)
            screensaverEnabled = false;
        else
            screensaverEnabled = true;

        timer = waitTime;
    }

    void Update()
    {
        if(screensaverEnabled)
        {
            // Any nonzero mouse axis counts as activity and restarts the full countdown.
            if (!Input.anyKeyDown && !(Input.GetAxis("Mouse X") > 0f) && !(Input.GetAxis("Mouse Y") > 0f) && !(Input.GetAxis("Mouse X") < 0f) && !(Input.GetAxis("Mouse Y") < 0f))
            {
                if(timer > 0)
                {
                    timer -= Time.deltaTime;
                }
                else
                {
                    if(!screensaver.activeInHierarchy)
                    {
                        screensaver.SetActive(true);
                    }
                }
            }
            else
            {
                timer = waitTime;
                screensaver.SetActive(false);
            }
        }
    }
}
