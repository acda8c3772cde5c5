/*
 * Shows one randomly chosen tip from the list each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tips : MonoBehaviour
{
    [SerializeField] string[] tips;
    Text myText;
    private void OnEnable()
    {
        myText = GetComponent<Text>();
        myText.text = tips[Random.Range(0, tips.Length)];
    }
}
