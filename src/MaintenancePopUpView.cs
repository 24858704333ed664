/*
 * Adds no members; all pop-up behaviour comes from PopUpBaseView.
 */
using UnityEngine;

public class MaintenancePopUpView : PopUpBaseView
{
}
