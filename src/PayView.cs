/*
 * Adds no members; its behaviour comes entirely from SettingBaseView.
 */
using UnityEngine;

public class PayView : SettingBaseView
{

}
