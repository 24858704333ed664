/*
 * Exposes an Init that only calls the base presenter's initialisation.
 */
using UnityEngine;

namespace e002_ice{
public class SharedGameViewPresenter : GameViewPresenterBase {

	public void Init()
	{
		base.Init();
	}
}
}
