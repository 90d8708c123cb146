// Stand-in for Unity's UI package (UnityEngine.UI.Text, Image, Button, InputField) and the empty
// namespaces UnityEngine.Events and UnityEngine.EventSystems that the scripts import (a namespace
// needs a type to exist). Nothing is drawn; the program presses buttons and types into fields itself.
namespace UnityEngine.Events { class Empty { } }

namespace UnityEngine.EventSystems { class Empty { } }

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
        public Font font;
        public Color color = Color.white;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;

        public Image image => GetComponent<Image>();
    }

    public class InputField : Behaviour
    {
        public string text = "";
    }
}
