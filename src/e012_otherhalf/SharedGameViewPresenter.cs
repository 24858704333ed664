/*
 * Adds no behavior of its own; Init only runs the base class initialization.
 */
using UnityEngine;

namespace e012_otherhalf
{
	public class SharedGameViewPresenter : GameViewPresenterBase
	{
		public void Init()
		{
			base.Init();
		}
	}
}
