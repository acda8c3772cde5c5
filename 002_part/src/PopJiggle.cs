using UnityEngine;

public class PopJiggle : MonoBehaviour
{
    [SerializeField] bool growFirst = true;
    [SerializeField] float speed;
    [SerializeField] bool rotate;
    [SerializeField] bool flipZ;
    bool grow = true;
    Vector3 tempScale;
    float startingScale;
    bool shrink;

    void Start()
    {
        // Only the x scale is read; the object is assumed to start uniformly scaled.
        startingScale = transform.localScale.x;
        if (!growFirst)
        {
            if (!flipZ)
            {
                // tempScale is set here only when not growing first; otherwise it starts at zero
                // and grows from there.
                tempScale = new Vector3(startingScale, startingScale, startingScale);
            }
            else
            {
                tempScale = new Vector3(startingScale, startingScale, -startingScale);
            }
            shrink = true;
            grow = false;
        }
    }

    void Update()
    {
        if (rotate)
        {
            transform.Rotate(100 * Vector3.up * Time.deltaTime);
        }

        // Compares the vector magnitude, not one axis, against twice the starting scale; a uniform
        // scale s has magnitude about 1.73 s.
        if (transform.localScale.magnitude < startingScale * 2 && grow)
        {
            tempScale.x += Time.deltaTime * speed;
            tempScale.y += Time.deltaTime * speed;
            if (!flipZ)
            {
                tempScale.z += Time.deltaTime * speed;
            }
            else
            {
                // With flipZ the z axis is kept negative, so it grows more negative while x and y
                // grow.
                tempScale.z += Time.deltaTime * -speed;
            }
        }
        else
        {
            grow = false;
            shrink = true;
        }

        // Shrinking stops 0.2 below the growth limit, so the pulse swings in a narrow band around
        // that limit rather than back to the starting size. Below a starting scale of 0.2 it stops
        // at the starting scale, so a small object never shrinks through zero.
        if (transform.localScale.magnitude > Mathf.Max(startingScale * 2 - 0.2f, startingScale) && shrink)
        {
            tempScale.x -= Time.deltaTime * speed;
            tempScale.y -= Time.deltaTime * speed;
            if (!flipZ)
            {
                tempScale.z -= Time.deltaTime * speed;
            }
            else
            {
                tempScale.z -= Time.deltaTime * -speed;
            }
        }
        else
        {
            shrink = false;
            grow = true;
        }

        transform.localScale = tempScale;
    }
}
