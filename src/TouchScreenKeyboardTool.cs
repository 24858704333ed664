/*
 * Opens the platform touch-screen keyboard and, for passwords, keeps the real characters in a
 * static field while the keyboard shows only asterisks. UpdatePasswordText is meant to be called
 * each time the keyboard text changes, after Open or OpenPassword has stored the keyboard. Two
 * helpers strip or detect emoji-like characters.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class TouchScreenKeyboardTool
{
    public static TouchScreenKeyboard mobileKeyboard;
    /// <summary>
    /// The unmasked password, rebuilt by UpdatePasswordText from the keyboard's edits.
    /// </summary>
    public static string mobile_password;
    public static void OpenPassword(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = @"""")
    {
        Open(text, keyboardType, autocorrection, multiline, secure, alert, textPlaceholder);
        // The keyboard starts holding text itself, so this call only records text as
        // mobile_password without masking.
        TouchScreenKeyboardTool.UpdatePasswordText(text);
    }
    public static void Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = @"""")
    {
        mobileKeyboard = TouchScreenKeyboard.Open(text, keyboardType, autocorrection, multiline, secure, alert, textPlaceholder);
    }

    /// <summary>
    /// Compares the keyboard text with the known password text: a shorter keyboard text cuts the
    /// password to that length, a longer one appends the new tail; returns the masked keyboard
    /// text, or null with no keyboard.
    /// </summary>
    public static string UpdatePasswordText(string text)
    {
        if (mobileKeyboard != null)
        {
            string oldPa = mobileKeyboard.text;
            if (oldPa.Length < text.Length)
            {
                if (oldPa.Length == 0)
                {
                    text = string.Empty;
                }
                else
                {
                    text = text.Substring(0, oldPa.Length);
                    string test = string.Empty;
                    for (int i = 0; i < text.Length; i++)
                    {
                        test += "*";
                    }
                    if (mobileKeyboard != null)
                        mobileKeyboard.text = test;
                }
            }
            else if (oldPa.Length > text.Length)
            {
                // E.g. password "ab", keyboard "**c": removeStr is "c", password becomes "abc",
                // keyboard "***".
                string removeStr = oldPa.Substring(text.Length, oldPa.Length - text.Length);

                text += removeStr;

                string test = string.Empty;
                for (int i = 0; i < text.Length; i++)
                {
                    test += "*";
                }
                mobileKeyboard.text = test;

            }
            mobile_password = text;
            return mobileKeyboard.text;
        }
        else
            return null;

    }

    ///<summary>
    ///String表情符号过滤 
    ///</summary>
    ///<param name="s">string</param>
    public static string RemoveEmoji(string s)
    {

        // \p{Cs} matches each surrogate half, so any character outside the Basic Multilingual
        // Plane is removed.
        return Regex.Replace(s, @"\p{Cs}|[✂-➰]", string.Empty);
    }

    ///<summary>
    ///Char表情符号检查 
    ///</summary>
    ///<param name="c">char</param>
    public static bool IsEmojiEmoji(char c)
    {

        return Regex.IsMatch(c.ToString(), @"\p{Cs}|[✂-➰]");
    }

}
