/*
 * Init only forwards to the base presenter's Init.
 */
using UnityEngine;

namespace l002_antonym
{
    public class SharedGameViewPresenter : GameViewPresenterBase
    {
        public void Init()
        {
            base.Init();
        }


    }

}
