/*
 * Spawns bird prefabs under a container, keeps them in listOfBird, and relays each bird's click
 * and stealing events through its own events, so listeners subscribe once here rather than on each
 * bird. Birds are addressed by their position in listOfBird, so BirdAppear's index must be below
 * the number of InstBird calls since the last reset. ResetAllBirds destroys each bird's parent
 * object and starts a new list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace a016_quickeye
{
    public class BirdViewPresenter : GameViewPresenterBase
    {
        Direction dir;

        public GameObject birdPrefab;
        public GameObject birdContainer;

        public List<BirdView> listOfBird;

        public OnBirdClickedEvent onBirdClicked;

        public OnBirdStartStealingEvent onBirdStartStealing;

        public AudioClip birdClickedSound;
        public AudioClip birdAppearedSound;

        private void OnDestroy()
        {
            onBirdClicked.RemoveAllListeners();
            onBirdStartStealing.RemoveAllListeners();
        }

        public void Init()
        {
            ResetAllBirds();
        }

        public void InstBird()
        {
            // The BirdView is looked up among the prefab's children; ResetAllBirds depends on this
            // and destroys bv.transform.parent to remove the whole prefab.
            GameObject _go = Instantiate(birdPrefab, birdContainer.transform);
 
            BirdView _bv = _go.GetComponentInChildren<BirdView>();

            listOfBird.Add(_bv);
            // Clearing first means a prefab that already carries listeners relays each event only
            // once, to this presenter.
            _bv.onBirdClicked.RemoveAllListeners();
            _bv.onBirdClicked.AddListener(Clicked);
            _bv.onBirdStartStealing.RemoveAllListeners();
            _bv.onBirdStartStealing.AddListener(StartStealing);
        }

        public void AllBirdsOut()
        {
            foreach(BirdView bv in listOfBird)
            {
                bv.OutAnim();
            }
        }

        public void ResetAllBirds()
        {
            if (listOfBird != null)
            {
                foreach (BirdView bv in listOfBird)
                {
                    bv.ResetAnim();
                    Destroy(bv.transform.parent.gameObject);
                }
            }

            listOfBird = new List<BirdView>();
        }

        public void Clicked(BirdView bv, PointerEventData data)
        {
            onBirdClicked.Invoke(bv, data);
        }

        public void StartStealing(BirdView bv)
        {
            onBirdStartStealing.Invoke(bv);
        }

        /// <summary>
        /// dir sets the facing (0 left, 1 right), index picks the spawned bird from the list, and
        /// birdIndex is stored on that bird as its index.
        /// </summary>
        public void BirdAppear(int dir, int index, int birdIndex)
        {
            listOfBird[index].SetDirection(dir, birdIndex);
            listOfBird[index].InAnim();
        }
    }

}
