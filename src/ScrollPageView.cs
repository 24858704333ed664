/*
 * Holds a view whose Awake looks up the ScrollConflictManager on its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

public class ScrollPageView : BaseView
{
	public ScrollConflictManager scrollConflictManager;

	protected override void Awake()
	{
		scrollConflictManager = GetComponent<ScrollConflictManager>();
    }
}
