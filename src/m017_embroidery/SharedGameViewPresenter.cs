/*
 * Adds only a public Init that calls the base class Init.
 */
using UnityEngine;

namespace m017_embroidery
{
    public class SharedGameViewPresenter : GameViewPresenterBase
    { 
        public void Init()
        {
            base.Init();
        }
    }
}
