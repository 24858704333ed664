/*
 * Builds a row of life icons once and shows how many lives remain by tinting the first icons on
 * and the rest gray.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCommonUI
{
    public class LifeView : MonoBehaviour
    {
        public GameObject lifePrefab;
        public RectTransform lifeParent;

        List<Life> lifes;

        public void Init(int lifeCount)
        {
            if(lifes == null)
            {
                lifes = new List<Life>();
                // Icons step 64 units leftward from the parent's origin: with three icons, x is 0,
                // -64 and -128.
                int space = 64;
                for(int i = 0; i < lifeCount; i++)
                {
                    GameObject lifeInst = Instantiate(lifePrefab);
                    lifeInst.transform.SetParent(lifeParent, false);
                    lifeInst.transform.localPosition = new Vector3(-space * i, 0, 0);
                    lifes.Add(lifeInst.GetComponent<Life>());
                }
            }

            UpdateLifes(lifeCount);
        }

        public void UpdateLifes(int activeLifeCount)
        {
            if (lifes != null)
            {
                for (int i = 0; i < lifes.Count; i++)
                {
                    // With three icons and a count of 1, only index 0 is on; any count above the
                    // icon total lights them all.
                    lifes[i].UpdateLife(i < activeLifeCount);
                }
            }
        }
    }
}
