/*
 * Owns the choice buttons and the continue button and relays their clicks through its own events.
 * Init numbers each choice button by array position and rewires its listeners. SetTexts fills in
 * words in order, and CorrectButtonView and WrongButtonView find buttons by comparing those words.
 * Animation calls go out to every button.
 */
using System.Collections.Generic;

namespace l003_sailboat
{
    public class ButtonViewPresenter : GameViewPresenterBase
    {
        public ButtonView[] choicesButtons;
        public ContinueButtonView continueButton;

        public OnButtonClickedEvent onButtonClicked;
        public OnContinueButtonClickedEvent onContinueButtonClicked;

        public void Init()
        {
            // A fresh event is made each time, so listeners attached before Init are dropped.
            onButtonClicked = new OnButtonClickedEvent();
            for (int i = 0; i < choicesButtons.Length; i++)
            {
                var bv = choicesButtons[i];
                bv.leftRightIndex = i;
                // Clearing first keeps a repeated Init from registering ButtonClicked twice.
                bv.onButtonClicked.RemoveAllListeners();
                bv.onButtonClicked.AddListener(ButtonClicked);
            }

            continueButton.onButtonClicked.RemoveAllListeners();
            continueButton.onButtonClicked.AddListener(ContinueButtonClicked);
        }

        public void SetTexts(List<string> words)
        {
            // Word i goes to button i. There must be no more words than buttons, and buttons past
            // the end of the list keep their old text.
            for (int i = 0; i < words.Count; i++)
            {
                choicesButtons[i].SetText(words[i]);
            }
        }

        public void ChangeAnim()
        {
            foreach (var bv in choicesButtons)
            {
                bv.ChangeAnim();
            }
        }

        public void ActiveContinueButton()
        {
            continueButton.AppearAnim();
        }

        public void InactiveContinueButton()
        {
            continueButton.ExitAnim();
        }

        public void ResetTexts()
        {
            foreach (ButtonView bv in choicesButtons)
            {
                bv.ExitAnim();
            }
        }

        // event commands

        void ButtonClicked(ButtonView bv, UnityEngine.EventSystems.PointerEventData ped)
        {
            onButtonClicked.Invoke(bv, ped);
        }

        /// <summary>
        /// Blocks every choice until SetText is called on it again.
        /// </summary>
        public void CantClick()
        {
            foreach (var bv in choicesButtons)
            {
                bv.canClick = false;
            }
        }

        void ContinueButtonClicked(UnityEngine.EventSystems.PointerEventData data)
        {
            onContinueButtonClicked.Invoke(data);
        }

        /// <summary>
        /// Scans all buttons, so with duplicate words the last match is returned; returns null when
        /// none matches.
        /// </summary>
        public ButtonView CorrectButtonView(string _words)
        {
            ButtonView returnButtonChoice = null;
            foreach (var bv in choicesButtons)
            {
                if (bv.word == _words)
                {
                    returnButtonChoice = bv;
                }
            }

            return returnButtonChoice;
        }

        /// <summary>
        /// Returns the last button whose word differs; with two buttons, that is the one not
        /// holding _words.
        /// </summary>
        public ButtonView WrongButtonView(string _words)
        {
            ButtonView returnButtonChoice = null;
            foreach (var bv in choicesButtons)
            {
                if (bv.word != _words)
                {
                    returnButtonChoice = bv;
                }
            }

            return returnButtonChoice;
        }

        void Update()
        {

        }
    }
}
