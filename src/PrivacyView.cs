/*
 * Declares a settings page with no members of its own; SettingBaseView supplies its behaviour.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PrivacyView : SettingBaseView
{
    #region Serializable Field
    #endregion
}
