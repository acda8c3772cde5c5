/*
 * Swings the object back and forth along x between -max and +max. Start fixes both endpoints, and
 * Update interpolates between them each frame, moving anchoredPosition for a RectTransform and
 * world position otherwise.
 */
using UnityEngine;

public class SwingTween : MonoBehaviour
{
    [SerializeField] float max;
    [SerializeField] float speed;

    bool rect = false;
    RectTransform rectTransform;
    Vector3 startingPos;
    Vector3 deltaPos;



    float timePassed = 0;


    // Start is called before the first frame update
    void Start()
    {

        if (GetComponent<RectTransform>())
        {
            rect = true;
            rectTransform = GetComponent<RectTransform>();
            startingPos = rectTransform.anchoredPosition;
            // Only x is forced to -max; y and z keep their starting values.
            startingPos.x = -max;

            // The span is twice max, so the sweep ends at +max; for example, max 50 runs from -50
            // to 50.
            deltaPos.x = max * 2;
            deltaPos.y = 0;
            deltaPos.z = 0;


        }
        else
        {
            startingPos = transform.position;
            startingPos.x = -max;

            deltaPos.x = max * 2;
            deltaPos.y = 0;
            deltaPos.z = 0;

        }
        
        

        

    }

    // Update is called once per frame
    void Update()
    {
        timePassed += Time.deltaTime;

        if (rect)
        {
            // PingPong bounces t between 0 and 1, so with speed 0.5 each one-way sweep takes two
            // seconds.
            rectTransform.anchoredPosition = Vector3.Lerp(startingPos, startingPos + deltaPos, Mathf.PingPong(timePassed * speed, 1));
        }
        else
        {
            transform.position = Vector3.Lerp(startingPos, startingPos + deltaPos, Mathf.PingPong(timePassed * speed, 1));
        }


    }
}
