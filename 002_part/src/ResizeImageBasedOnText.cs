/*
 * Sizes a background Image to its text plus padding, at Start and whenever UpdateSize is called.
 */
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;

public class ResizeImageBasedOnText : MonoBehaviour
{
    [SerializeField] RTLTextMeshPro textComponent;
    [SerializeField] Image imageComponent;
    [SerializeField] float paddingX = 30f;
    [SerializeField] float paddingY = 12f;
    Vector2 textSize;

    void Start()
    {
        UpdateSize();
    }

    public void UpdateSize()
    {
        // If the text wants more than its rect's width, it uses that width with the preferred
        // height; otherwise it uses the rect's sizeDelta.
        textSize = textComponent.preferredWidth > textComponent.rectTransform.rect.width ? new Vector2(textComponent.rectTransform.rect.width, textComponent.preferredHeight) : textComponent.rectTransform.sizeDelta;
        imageComponent.rectTransform.sizeDelta = textSize + new Vector2(paddingX, paddingY);
    }
}
