// A plain stand-in for Unity's TextMeshPro package (namespace TMPro); nothing is drawn.
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TMP_Text : Component
    {
        public string text = "";
    }

    /// <summary>
    /// Setting text from code does not raise onEndEdit; the host raises it when typing ends.
    /// </summary>
    public class TMP_InputField : Component
    {
        public string text = "";
        public UnityEvent<string> onEndEdit = new();
    }
}
