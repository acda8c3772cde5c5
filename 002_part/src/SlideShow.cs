/*
 * Crossfades a pair of RawImages through a set of textures, either in order or at random. Update
 * fades nextSlide, which holds the outgoing texture, down and currentSlide, which holds the
 * incoming one, up. When nextSlide reaches alpha zero it swaps textures, resets the alphas and
 * stops fading, and WaitThenFade restarts the fade after waitTime.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SlideShow : MonoBehaviour
{
    bool fade;
    public int index;
    public int randomIndex;
    Color currentSlideColor=Color.white;
    Color nextSlideColor=Color.white;

    [SerializeField]
    float waitTime;
    [SerializeField]
    Texture[] slides;
    [SerializeField]
    RawImage currentSlide;
    [SerializeField]
    RawImage nextSlide;
    [SerializeField]
    bool random;

    /// <summary>
    /// Enabling starts mid-fade with currentSlide transparent.
    /// </summary>
    private void OnEnable()
    {
        fade = true;
        nextSlideColor = Color.white;
        currentSlideColor.a = 0f;
    }

    private void Update()
    {
        if (fade)
        {
            // Alpha changes by deltaTime per frame, so a full fade from 1 to 0 takes about one
            // second at any frame rate.
            if (nextSlide.color.a > 0f)
            {
                nextSlideColor.a -= Time.deltaTime;
                nextSlide.color = nextSlideColor;
                currentSlideColor.a += Time.deltaTime;
                currentSlide.color = currentSlideColor;
            }
            else
            {
                if (random)
                {
                    // nextSlide takes the texture that was just shown. The new draw repeats until
                    // it differs from index, and the int overload of Random.Range excludes its
                    // upper bound.
                    nextSlide.texture = slides[randomIndex];
                    do
                    {
                        randomIndex = Random.Range(0, slides.Length);
                    }
                    while (randomIndex == index);
                    currentSlide.texture = slides[randomIndex];
                    index = randomIndex;
                }
                else
                {
                    // Sequential mode wraps index from the last slide to 0, and the slide that fades
                    // out is the previous one, index - 1 modulo the slide count.
                    if (index <= slides.Length - 2)
                    {
                        index += 1;
                    }
                    else
                    {
                        index = 0;
                    }
                    currentSlide.texture = slides[index];
                    // With 4 slides, index 3 wraps to 0 and the outgoing texture becomes
                    // slides[3].
                    if (index == 0)
                    {
                        nextSlide.texture = slides[slides.Length - 1];
                    }
                    else
                    {
                        nextSlide.texture = slides[index - 1];
                    }
                }
                // The swap is invisible because the outgoing texture sits fully opaque on
                // nextSlide while the incoming one starts at alpha 0.
                currentSlideColor.a = 0f;
                currentSlide.color = currentSlideColor;
                nextSlideColor.a = 1f;
                nextSlide.color = nextSlideColor;
                // The wait timer sets fade again after waitTime.
                StartCoroutine(WaitThenFade());
                fade = false;
            }
        }
    }

    /// <summary>
    /// Restoring fade and the colors resumes Update's fade, which reads nextSlide's alpha of 1 set
    /// at the swap.
    /// </summary>
    IEnumerator WaitThenFade()
    {
        yield return new WaitForSeconds(waitTime);
        fade = true;
        nextSlideColor = Color.white;
        currentSlideColor.a = 0f;
    }
}
