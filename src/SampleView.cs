/*
 * Declares an empty view class that adds nothing to what BaseView provides.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SampleView : BaseView
{
    public SampleView()
    {
    }
}
