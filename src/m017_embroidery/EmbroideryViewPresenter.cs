/*
 * Shows one embroidery piece at a time, sits between two buttons and plays the feedback for each
 * answer. Init wires both buttons so that their clicks leave through onButtonClicked, with true
 * for left and false for right. Init also parses four hex colors. CreateEmbro builds a piece from
 * a color index and sprite indexes. The Move methods send the piece away, and embroInTheScreen
 * records whether a piece is showing. Init must run before CreateEmbro, because colorList is
 * filled there.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

namespace m017_embroidery
{
    public class EmbroideryViewPresenter : GameViewPresenterBase
    {
        public EmbroideryView embroItem;
        public List<Sprite> fgList,mgList,bgList;
        private string[] colorStringList;
        private Color[] colorList;

        public ButtonView leftButton;
        public ButtonView rightButton;
        public OnButtonClickedEvent onButtonClicked;

        public bool embroInTheScreen = false;

        [SerializeField]private ParticleSystem  correctAnswer;
        
        /// <summary>
        /// Calling Init again replaces onButtonClicked with a new event and drops its listeners.
        /// RemoveAllListeners stops repeat calls from stacking the button handlers.
        /// </summary>
        public void Init()
        {
            embroInTheScreen = false;
            leftButton.Init();
            rightButton.Init();
            onButtonClicked=new OnButtonClickedEvent();
            colorList=new Color[4];
            colorStringList=new string[4];
            colorStringList[0] = "#BA3A28";							
            colorStringList[1] = "#6DA5ED";
            colorStringList[2] = "#1F8F6B";
            colorStringList[3] = "#9C4496";
            for(int i =0;i<4;i++)
            {
                // If a string fails to parse, that slot keeps the default all-zero Color.
                if (ColorUtility.TryParseHtmlString(colorStringList[i], out var color))
                {
                    colorList[i] = color;
                }
            }
            leftButton.onButtonClicked.RemoveAllListeners();
            leftButton.onButtonClicked.AddListener(LeftClicked);
            
            rightButton.onButtonClicked.RemoveAllListeners();
            rightButton.onButtonClicked.AddListener(RightClicked);
        }
        
        /// <summary>
        /// _colorId must be 0 to 3, and each sprite id must be a valid index into its list. An
        /// _fgId of -1 builds the piece with no foreground sprite.
        /// </summary>
        public void CreateEmbro(int _colorId,int _bgId,int _mgId,int _fgId)
        {
            embroInTheScreen = true;
            if (_fgId == -1)
            {
                embroItem.CreateEmbro(colorList[_colorId],bgList[_bgId],mgList[_mgId]);
            }
            else
            {
                embroItem.CreateEmbro(colorList[_colorId],bgList[_bgId],mgList[_mgId],fgList[_fgId]);
            }
        }
        
        /// <summary>
        /// The button's own flag is ignored, so only the side decides the bool that is passed on.
        /// </summary>
        private void LeftClicked(bool any, PointerEventData data)
        {
            onButtonClicked.Invoke(true,data);
        }
        private void RightClicked(bool any, PointerEventData data)
        {
            onButtonClicked.Invoke(false,data);
        }

        public void MoveLeft()
        {
            embroInTheScreen = false;
            embroItem.embroLeft();
        }

        public void MoveRight()
        {
            embroInTheScreen = false;
            embroItem.embroRight();
        }

        public void MoveDown()
        {
            embroInTheScreen = false;
            embroItem.embroOut();
        }

        /// <summary>
        /// The combo particle plays on every correct answer, before the button on that side
        /// animates.
        /// </summary>
        public void PlayCorrect(bool isLeft)
        {
            PlayComboParticle();

            if (isLeft)
            {
                leftButton.CorrectAnim();
            }
            else
            {
                rightButton.CorrectAnim();
            }
        }

        public void PlayWrong(bool isLeft)
        {
            if (isLeft)
            {
                leftButton.WrongAnim();
            }
            else
            {
                rightButton.WrongAnim();
            }
        }

        private void Update()
        {
        }

        public void PlayComboParticle()
        {
            correctAnswer.Play();
        }
    }
}
