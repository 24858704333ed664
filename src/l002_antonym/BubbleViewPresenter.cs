/*
 * Spawns and tracks the bubbles of a round: Init clears old bubbles and fills a two-color palette,
 * SetSpawnPoints lays out evenly spaced x positions, and CreateBubble instantiates a BubbleView at
 * one of them and starts its grow coroutine. Each bubble's click event is relayed through this
 * presenter's own onBubbleClicked, so listeners subscribe once here. bubbleList holds the live
 * bubbles; removal bursts them, and burst bubbles remove their own game objects after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace l002_antonym
{
    public class BubbleViewPresenter : GameViewPresenterBase
    {
        public BubbleView bubblePrefab; //Prefab to be instantiated to create a new bubble
        public Transform bubbleGroupTransform; //Parent to set for new created bubble gameobject
        public GameObject leftBound; //Left boundary where gameobject can spawn
        public GameObject rightBound; //Right boundary where gameobject can spawn

        [Header("setup by script")]
        public List<BubbleView> bubbleList; //List of current spawned bubble in the game
        public List<Color> colorList; //List of color that the bubble can be selected
        public List<float> origSpawnPoints;
        private List<Coroutine> listOfCreateBubble;

        public OnBubbleClickedEvent onBubbleClicked;

        public override void Init()
        {
            // DestroyAllBubble runs before the lists are recreated so it clears the previous
            // round's bubbles; on the first call both lists are still null and it skips them.
            onBubbleClicked = new OnBubbleClickedEvent();
            DestroyAllBubble();
            base.Init();
            listOfCreateBubble = new List<Coroutine>();
            bubbleList = new List<BubbleView>();
            colorList = new List<Color>();

            // Index 0 and 1 are the only entries, so BubbleAttr.colorIndex must be 0 or 1.
            Color lightBlue = new Color32(151, 219, 211, 255);
            colorList.Add(lightBlue);
            Color lightRed = new Color32(255, 183, 107, 255);
            colorList.Add(lightRed);
        }


        public void SetSpawnPoints(int amtOfStep)
        {
            origSpawnPoints = new List<float>();
            for (int i = 1; i <= amtOfStep; i++)
            {
                // Dividing by amtOfStep + 1 keeps points off both bounds: with 3 steps between x
                // -4 and 4, t is 0.25, 0.5 and 0.75, giving -2, 0 and 2.
                float t = (float)i / (float)(amtOfStep + 1);

                origSpawnPoints.Add(Mathf.Lerp(leftBound.transform.position.x, rightBound.transform.position.x, t));
            }
        }

        //Function to create a bubble
        public void CreateBubble(int location, BubbleAttr _attr)
        {
            // location indexes origSpawnPoints, so SetSpawnPoints must have run and location must
            // be below its step count.
            float leftBoundVal = origSpawnPoints[location];
            float posY = bubbleGroupTransform.transform.position.y;
            Vector3 pos = new Vector3(leftBoundVal, bubbleGroupTransform.transform.position.y);
            BubbleView go = Instantiate(bubblePrefab, pos, bubbleGroupTransform.rotation, bubbleGroupTransform);
            listOfCreateBubble.Add(StartCoroutine(go.CreateBubble(_attr, colorList[_attr.colorIndex])));
            // The grow coroutine has already created the bubble's event, so its listeners can be
            // replaced right after it starts.
            go.onBubbleClicked.RemoveAllListeners();
            go.onBubbleClicked.AddListener(OnBubbleClicked);
            go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y, 0);

            AddBubbleToList(go);
        }

        void OnDestroy()
        {
            onBubbleClicked.RemoveAllListeners();
        }

        public void OnBubbleClicked(BubbleView _bubble, Vector3 pos)
        {
            if (onBubbleClicked != null)
            {
                onBubbleClicked.Invoke(_bubble, pos);
            }
        }

        public void AddBubbleToList(BubbleView _view)
        {
            bubbleList.Add(_view);
        }

        public void RemoveBubbleFromList(BubbleView _view)
        {
            _view.BurstAnim();
            bubbleList.Remove(_view);
        }

        public void PushAllBubbleUp()
        {
            foreach (BubbleView view in bubbleList)
            {
                view.AddRandomForceUp();
            }
        }

        //This will destroy all of the bubbles that currently exist
        public IEnumerator BurstAllBubble()
        {
            // Growth coroutines are stopped so bubbles do not keep scaling while they burst.
            for (int i = 0; i < listOfCreateBubble.Count; i++)
            {
                StopCoroutine(listOfCreateBubble[i]);
            }
            while (bubbleList.Count > 0)
            {
                bubbleList[0].AllWrongBurstAnim();
                bubbleList.RemoveAt(0);
                yield return new WaitForSeconds(0.02f);
            }
            // Waits the same 0.917 seconds the last bubble takes before destroying itself.
            yield return new WaitForSeconds(0.917f);
        }

        public void DestroyAllBubble()
        {
            if (listOfCreateBubble != null)
            {
                for (int i = 0; i < listOfCreateBubble.Count; i++)
                {
                    StopCoroutine(listOfCreateBubble[i]);
                }
            }
            if (bubbleList != null)
            {
                for (int i = 0; i < bubbleList.Count; i++)
                {
                    Destroy(bubbleList[i].gameObject);
                }
                bubbleList = new List<BubbleView>();
            }

        }
    }

}
