/*
 * Init only forwards to the base presenter's Init.
 */
using UnityEngine;

namespace m015_correctcolor
{
  public class SharedGameViewPresenter : GameViewPresenterBase
  {
    public void Init()
    {
      base.Init();
    }
  }
}
