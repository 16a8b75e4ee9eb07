// Stand-in for Unity's UnityEngine.UI assembly: the widgets that the code adds, clones and reads.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public enum Type
        {
            Simple,
            Sliced
        }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    /// <summary>
    /// Empty in this stub, while Unity's RectMask2D clips child graphics to its rectangle.
    /// </summary>
    public class RectMask2D : MonoBehaviour
    {
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();
        public bool interactable { get; set; } = true;
    }
}
