// Stand-in for Unity UI's Selectable, Button, Slider and InputField (Unity UI package, not available from a registry).
namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable { }

    public class Slider : Selectable
    {
        float min, max = 1f, current;
        public float maxValue { get => max; set { max = value; current = Clamp(current); } }
        public float value { get => current; set => current = Clamp(value); }
        float Clamp(float v) => Mathf.Clamp(v, Mathf.Min(min, max), Mathf.Max(min, max));
    }

    public class InputField : Selectable
    {
        string value = "";
        public string text { get => value; set => this.value = value ?? ""; }
    }
}
