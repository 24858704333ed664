// Stand-in for UnityEngine.ColorUtility (Unity engine): parses HTML colour strings.
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Only parsing is here, while Unity's ColorUtility can also turn a colour back into a hex
    /// string with ToHtmlStringRGB and ToHtmlStringRGBA.
    /// </summary>
    public static class ColorUtility
    {
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0, 0, 0, 1);
            if (string.IsNullOrEmpty(htmlString)) return false;
            string s = htmlString.Trim();
            if (s[0] != '#')
            {
                switch (s.ToLowerInvariant())
                {
                    case "red": color = Color.red; return true;
                    case "cyan": color = Color.cyan; return true;
                    case "blue": color = new Color(0, 0, 1, 1); return true;
                    case "darkblue": color = new Color(0, 0, 0.627451f, 1); return true;
                    case "lightblue": color = new Color(0.678431f, 0.847059f, 0.901961f, 1); return true;
                    case "purple": color = new Color(0.501961f, 0, 0.501961f, 1); return true;
                    case "yellow": color = new Color(1, 1, 0, 1); return true;
                    case "lime": color = new Color(0, 1, 0, 1); return true;
                    case "fuchsia": case "magenta": color = Color.magenta; return true;
                    case "white": color = Color.white; return true;
                    case "silver": color = new Color(0.752941f, 0.752941f, 0.752941f, 1); return true;
                    case "grey": case "gray": color = new Color(0.501961f, 0.501961f, 0.501961f, 1); return true;
                    case "black": color = Color.black; return true;
                    case "orange": color = new Color(1, 0.647059f, 0, 1); return true;
                    case "brown": color = new Color(0.647059f, 0.164706f, 0.164706f, 1); return true;
                    case "maroon": color = new Color(0.501961f, 0, 0, 1); return true;
                    case "green": color = new Color(0, 0.501961f, 0, 1); return true;
                    case "olive": color = new Color(0.501961f, 0.501961f, 0, 1); return true;
                    case "navy": color = new Color(0, 0, 0.501961f, 1); return true;
                    case "teal": color = new Color(0, 0.501961f, 0.501961f, 1); return true;
                    case "aqua": color = Color.cyan; return true;
                    default: return false;
                }
            }
            string hex = s.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                string full = "";
                foreach (char c in hex) full += new string(c, 2);
                hex = full;
            }
            if (hex.Length != 6 && hex.Length != 8) return false;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
            if (hex.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }
}
