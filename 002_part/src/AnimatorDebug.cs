/*
 * Debug helper: scrolling the mouse wheel up fires the "Go" trigger and scrolling down fires
 * "Back" on this object's Animator.
 */
using UnityEngine;

public class AnimatorDebug : MonoBehaviour
{
    private Animator animator;
    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetAxis("Mouse ScrollWheel") > 0f)
        {
            animator.SetTrigger("Go");
        }
        if (Input.GetAxis("Mouse ScrollWheel") < 0f)
        {
            animator.SetTrigger("Back");
        }
    }
}
