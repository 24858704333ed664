/*
 * Sits between ResultView and whoever listens to its onScreenClicked. It forwards score text, skip
 * button and animation calls to the view, and it fills the result screen with copies of sushi.
 * Init must run before everything else: it creates the sushi list and the event, hooks Clicked to
 * the view's event, and colours the wrong dish. ShowSushi and ShowImmediateSushi clone into
 * SushiGroup and record the clones in createdSushi. WrongDishSetup clones onto WrongDish and
 * records the clone in resultSushiView. RefreshScene destroys both kinds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace m014_sushimi
{
    public class ResultViewPresenter : GameViewPresenterBase
    {
        public Button skipButton;

        // resultView
        public ResultView resultView;

        // drow sushisGroup
        public GameObject SushiGroup;

        //result Dish
        public GameObject WrongDish;

        public SushiView resultSushiView;
        private List<SushiView> createdSushi;

        /// <summary>
        /// Created in Init and raised from Clicked when the view's button is pressed.
        /// </summary>
        public OnScreenClickedEvent onScreenClicked;

        // wrongDish
        private Color wrongDishColor;
        /// <summary>
        /// The Image on WrongDish, coloured once in Init.
        /// </summary>
        private Image wrongDish;

        public void Init()
        {
            StartPosAnim();

            createdSushi = new List<SushiView>();

            onScreenClicked = new OnScreenClickedEvent();

            // Clearing first means calling Init again still leaves only one Clicked listener on
            // the view's event.
            resultView.onScreenClicked.RemoveAllListeners();
            resultView.onScreenClicked.AddListener(Clicked);

            wrongDish = WrongDish.GetComponent<Image>();
            Color color;
            // If parsing fails, wrongDishColor keeps its default, all-zero colour.
            if (ColorUtility.TryParseHtmlString("#437781FF", out color))
            {
                wrongDishColor = color;
            }
            wrongDish.color = wrongDishColor;
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame. Once that happens, the overridden
        /// UnityEngine.Object == treats resultSushiView as null, so later calls skip it.
        /// </summary>
        public void RefreshScene()
        {
            if (createdSushi.Count > 0)
            {
                foreach (var sushi in createdSushi)
                {
                    Destroy(sushi.gameObject);
                }
            }
            createdSushi = new List<SushiView>();

            // get rid of wrongSushi too
            if (resultSushiView != null)
            {
                Destroy(resultSushiView.gameObject);
            }
        }

        public void SetAnswerText(int sectionQuestion, int correctSushiClicked)
        {
            resultView.SetAnswerText(sectionQuestion, correctSushiClicked);
        }


        /// <summary>
        /// The clone sits at WrongDish's world position as its child. GetAnimator has to run first
        /// because _anim is only set there; the animator is then turned off so the clone stays
        /// still at 1.6 scale.
        /// </summary>
        public void WrongDishSetup(SushiView selectedSushi)
        {
            SushiView wrongSushi;
            wrongSushi = Instantiate(selectedSushi, WrongDish.transform.position, Quaternion.identity, parent: WrongDish.transform);

            wrongSushi.GetAnimator();
            wrongSushi._anim.enabled = false;
            wrongSushi.DishColorSetup(wrongDishColor);
            wrongSushi.GetComponent<RectTransform>().localScale = new Vector3(1.6f, 1.6f, 1f);

            resultSushiView = wrongSushi;
        }

        /// <summary>
        /// The coroutine runs on this presenter, so deactivating this object also stops the delay
        /// before the button appears.
        /// </summary>
        public void CanSkip()
        {
            StartCoroutine(resultView.CanSkip());
        }
        public void OffButton()
        {
            resultView.ButtonOff();
        }

        /// <summary>
        /// Yield on this to wait until the view's ResultInAnim has finished, meaning ResultAppeared
        /// has been called.
        /// </summary>
        public IEnumerator FadeInAnim()
        {
            yield return StartCoroutine(resultView.ResultInAnim());
        }
        public void FadeOutAnim()
        {
            resultView.ResultOutAnim();
        }
        public void ResultEndAnim()
        {
            resultView.ResultEndAnim();
        }

        public void StartPosAnim()
        {
            resultView.StartPosAnim();
        }

        /// <summary>
        /// Plays the "objectIn" trigger; ShowImmediateSushi is the same except that it uses
        /// "objectShow".
        /// </summary>
        public void ShowSushi(SushiView selectedSushi, Color dishColor)
        {
            SushiView showedSushi;
            showedSushi = Instantiate(selectedSushi, SushiGroup.transform);
            showedSushi.GetAnimator();
            showedSushi.DishColorSetup(dishColor);
            showedSushi.AppearInResultAnim();
            createdSushi.Add(showedSushi);
        }

        public void ShowImmediateSushi(SushiView selectedSushi, Color dishColor)
        {
            SushiView showedSushi;
            showedSushi = Instantiate(selectedSushi, SushiGroup.transform);
            showedSushi.GetAnimator();
            showedSushi.DishColorSetup(dishColor);
            showedSushi.AppearImmediateAnim();
            createdSushi.Add(showedSushi);
        }

        /// <summary>
        /// Runs when the view's button is clicked, as hooked up in Init.
        /// </summary>
        public void Clicked()
        {
            // so i invoke onScreenClicked to inform the quiz controller to let end point start
            onScreenClicked.Invoke();
        }

        private void Update()
        {
        }

        private void OnDestroy()
        {
            if ((object)onScreenClicked != null)
            {
                onScreenClicked.RemoveAllListeners();
            }
        }
    }
}
