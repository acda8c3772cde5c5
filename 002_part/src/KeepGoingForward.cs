using UnityEngine;

public class KeepGoingForward : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // Moves 2 units per second along local forward, independent of frame rate.
        transform.Translate(Vector3.forward * Time.deltaTime * 2);
    }
}
