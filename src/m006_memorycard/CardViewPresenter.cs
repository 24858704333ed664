/*
 * Shows a memory-card game's grid of card views and drives their animations. CreateCard
 * instantiates each card under gridParent and adds it to listOfCards, which all batch methods then
 * walk. Card clicks pass through ClickedAction to onCardClickedListener. LayoutSetup sizes the
 * grid by row count, and the coroutines trigger cards in random order 0.03 seconds apart. Init
 * must run before LayoutSetup, because it fetches the grid layout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace m006_memorycard
{
    public class CardViewPresenter : GameViewPresenterBase
    {
        public OnCardClickedEvent onCardClickedListener;
        public GameObject gridParent;
        public GameObject rowsPrefab;
        public List<GameObject> rows;
        public List<CardView> listOfCards; //The set of cards currently shown on the screen
        public CardView cardsPrefab;
        public List<Sprite> cardsSprites;

        public AudioClip leafSound;
        public AudioClip flipSound;
        public AudioClip groupCorrectSound;
        public AudioClip fireSound;

        GridLayoutGroup gridLayout;


        public override void Init()
        {
            base.Init();
            // Cached here because LayoutSetup uses it directly and fails if Init has not run.
            gridLayout = gridParent.GetComponent<GridLayoutGroup>();
        }

        public void CreateCard(CardAttr _type, int rows_id = 0)
        {
            CardView card = Instantiate(cardsPrefab, gridParent.transform);
            // The card's type is used as an index into cardsSprites, so it must lie within that
            // list's range.
            card.InitCard(_type, cardsSprites[_type.type]);
            // Each card reports clicks to ClickedAction, which forwards them to this presenter's
            // listener.
            card.onCardClickedListener.AddListener(ClickedAction);
            listOfCards.Add(card);
        }

        public void LayoutSetup(int totalRows)
        {
            gridLayout.enabled = true;
            gridLayout.constraintCount = totalRows;
            // Zero or negative row counts also take this first branch.
            if (totalRows <= 2)
            {
                gridLayout.cellSize = new Vector2(150, 200);
                gridLayout.spacing = new Vector2(6.9f, -6.67f);
            }
            else if (totalRows == 3)
            {
                gridLayout.cellSize = new Vector2(116, 154);
                gridLayout.spacing = new Vector2(6.9f, 6.17f);
            }
            else if (totalRows == 4)
            {
                gridLayout.cellSize = new Vector2(90, 120);
                gridLayout.spacing = new Vector2(5f, 6.17f);
            }
            else 
            {
                // Cells shrink as rows grow while keeping a 15:20 ratio; for example, 6 rows give
                // 360 / 6 = 60 wide and 60 * 20 / 15 = 80 high.
                float temp = 360f/ (float)totalRows;
                gridLayout.cellSize = new Vector2(temp, temp*20f/15f);
                gridLayout.spacing = new Vector2(4f, 6.17f);
            }
        }

        public void ResetLabel()
        {
            foreach (CardView cv in listOfCards)
            {
                cv.Delete();
            }
            // A fresh list replaces the old one so later batch calls skip the deleted cards.
            listOfCards = new List<CardView>();
        }

        public IEnumerator LeafAllCards()
        {
            List<int> listOfCardsPlayed = new List<int>();
            for (int i = 0; i < listOfCards.Count; ++i)
            {
                listOfCardsPlayed.Add(i);
            }            
            while (listOfCardsPlayed.Count > 0)
            {
                // A random remaining index is drawn and then removed, so every card is leafed
                // exactly once.
                int tempPos = HelperFunctions.ChooseRandomly<int>(listOfCardsPlayed);
                listOfCardsPlayed.Remove(tempPos);
                listOfCards[tempPos].LeafTrigger();
                yield return new WaitForSeconds(0.03f);
            }   
        }

        public void OpenAllCards()
        {
            foreach (CardView cv in listOfCards)
            {
                // Only closed cards are flipped, so already open ones do not replay the animation.
                if (!cv.opened)
                {
                    cv.FlipOpenAnimation();
                }
            }
        }

        public void InitOpenAllCards()
        {
            StartCoroutine(_InitOpenAllCards());
        }

        private IEnumerator _InitOpenAllCards()
        {
            List<int> listOfPos = new List<int>();

            for (int i=0; i<listOfCards.Count; i++)
            {
                listOfPos.Add(i);
            }

            for (int i=0; i<listOfCards.Count; i++)
            {
                listOfCards[i].InitOpenAnimation();
                // A zero-second wait still yields, so the opening animations start on successive
                // steps instead of all at once.
                yield return new WaitForSeconds(0f);
            }
        }

        public void CloseAllCards()
        {
            foreach (CardView cv in listOfCards)
            {
                cv.FlipCloseAnimation();
            }
        }

        public void ComboAllCards(int lastClickedType)
        {
            foreach (CardView cv in listOfCards)
            {
                // Every card sharing the last clicked type gets the correct-match animation.
                if (cv.attr.type == lastClickedType)
                {
                    cv.SetCorrectAnimation();
                }
            }
        }

        public IEnumerator BurnAllCards()
        {
            List<int> tempIndex = new List<int>();
            for (int i = 0; i < listOfCards.Count; ++i)
            {
                tempIndex.Add(i);
            }

            // The loop runs once per card, and each drawn index is removed, so no card burns
            // twice.
            for (int i = 0; i < listOfCards.Count; ++i)
            {
                int index = HelperFunctions.ChooseRandomly<int>(tempIndex);
                listOfCards[index].BurnAnimation();
                tempIndex.Remove(index);
                yield return new WaitForSeconds(.03f);
            }
        }

        void ClickedAction(CardView cv, Vector3 pos)
        {
            if (onCardClickedListener != null)
            {
                onCardClickedListener.Invoke(cv, pos);
            }
        }

        void OnDestroy()
        {
            // Drops subscribers so nothing calls into this destroyed presenter.
            onCardClickedListener.RemoveAllListeners();
        }
    }
}
