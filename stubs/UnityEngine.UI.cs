// A plain stand-in for Unity's UI package (namespace UnityEngine.UI); nothing is drawn.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Component
    {
        public UnityEvent onClick = new();
    }

    public class Image : Component
    {
        public Color color = new(1f, 1f, 1f);
    }
}
