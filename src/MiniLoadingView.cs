/*
 * Adds no members; its behaviour comes entirely from BaseView.
 */
using UnityEngine;

public class MiniLoadingView : BaseView
{
}
