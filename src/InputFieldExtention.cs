using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Sets up a text field in one call: keyboard, character filter, placeholder text, length limit
/// and handlers. Calling it again on the same field replaces the handlers set before.
/// </summary>
public static class InputFieldExtention
{
    public static void InitWord(this InputField inputField, TouchScreenKeyboardType keyboardType, InputField.CharacterValidation characterValidation, string placeholder, int characterLimit, UnityAction onEndEdit, UnityAction onValueChanged = null)
    {
        inputField.keyboardType = keyboardType;
        inputField.characterValidation = characterValidation;
        inputField.characterLimit = characterLimit;
        Text placeholderText = inputField.placeholder as Text;
        if (placeholderText != null)
        {
            placeholderText.text = placeholder;
        }

        inputField.onEndEdit.RemoveAllListeners();
        if (onEndEdit != null)
        {
            inputField.onEndEdit.AddListener(delegate { onEndEdit(); });
        }
        inputField.onValueChanged.RemoveAllListeners();
        if (onValueChanged != null)
        {
            inputField.onValueChanged.AddListener(delegate { onValueChanged(); });
        }
    }

    /// <summary>
    /// As InitWord, and the typed characters are hidden.
    /// </summary>
    public static void InitPassword(this InputField inputField, TouchScreenKeyboardType keyboardType, InputField.CharacterValidation characterValidation, string placeholder, int characterLimit, UnityAction onEndEdit, UnityAction onValueChanged = null)
    {
        InitWord(inputField, keyboardType, characterValidation, placeholder, characterLimit, onEndEdit, onValueChanged);
        inputField.inputType = InputField.InputType.Password;
    }
}
