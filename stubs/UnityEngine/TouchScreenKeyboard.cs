// Stand-in for UnityEngine.TouchScreenKeyboard (Unity engine): an on-screen keyboard that holds the text it was opened with.
namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        public string text { get; set; }
        public TouchScreenKeyboardType type { get; private set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
            => new TouchScreenKeyboard { text = text, type = keyboardType };
    }
}
