/*
 * Places a given list of background objects under the game scene transform and reports whether a
 * list has been set. For each object, SetupBackground makes it the first sibling so it draws
 * behind the scene's existing children. It also resets the object's scale and zeroes its anchored
 * y and z while keeping x.
 */
using UnityEngine;
using System.Collections.Generic;
using ELLEVO;

namespace v001_pairing
{
    public class BackgroundViewPresenter : GameViewPresenterBase
    {
        [SerializeField]
        private Transform gameSceneTransform;
        List<GameObject> currentBackground;
        public AudioClip bgm;

        /// <summary>
        /// A null argument changes nothing, so any list set earlier stays current. Every object
        /// must carry a RectTransform for the anchored-position step.
        /// </summary>
        public void SetupBackground(List<GameObject> background = null)
        {
            if (background != null)
            {
                currentBackground = background;
                for (int i = 0; i < currentBackground.Count; i++)
                {
                    currentBackground[i].transform.SetParent(gameSceneTransform);
                    currentBackground[i].transform.SetAsFirstSibling();
                    currentBackground[i].transform.localScale = UnityEngine.Vector3.one;

                    RectTransform temp = currentBackground[i].GetComponent<RectTransform>();
                    UnityEngine.Vector3 pos = new UnityEngine.Vector3(temp.anchoredPosition.x, 0, 0);
                    temp.anchoredPosition3D = pos;
                }
            }
        }

		/// <summary>
		/// Returns true once SetupBackground has received a non-null list.
		/// </summary>
		public bool GetCurrentBackground()

        {
            if (currentBackground == null)
                return false;

            return true;
        }
    }
}
