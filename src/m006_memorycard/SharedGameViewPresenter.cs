using UnityEngine;

namespace m006_memorycard
{
    /**
     * @brief This class will be plugged into every game in this plugin. 
     *  It holds up the commonly used methods / variables
     */
    public class SharedGameViewPresenter : GameViewPresenterBase
    {
        /// <summary>
        /// Hides rather than overrides the base Init, so calls through a base reference skip this
        /// method.
        /// </summary>
        public void Init() {
            base.Init();
        }
    }
}
