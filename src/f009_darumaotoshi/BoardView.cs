/*
 * Shows one falling board. It paints the board, its two rhombuses and its arrows, turns the arrows
 * to the board's direction or hides them on a bomb, and fires Animator triggers for correct,
 * combo, wrong and bomb moves. The Animator sits on the BoardElement object, whose relays call
 * back into the private handlers here to play particles, stop physics, recolor for a wrong move or
 * deactivate the board. Deactivation raises onBoardInactive with this view, and that is how the
 * presenter learns a board is done.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace f009_darumaotoshi
{
    public class BoardView : GameViewBase
    {
        private BoardAttr _attr;
        [SerializeField]
        private Image board;
        [SerializeField]
        private Image outterRhombus;
        [SerializeField]
        private Image innerRhombus;
        [SerializeField]
        private Image[] arrows;
        /// <summary>
        /// SetupBoard fills this with the parent object of each arrow image, so rotating or hiding
        /// a parent moves the whole arrow.
        /// </summary>
        private GameObject[] arrowObjects;
        private BoxCollider2D boxCollider;
        
        [SerializeField]
        private BoardElement element;
        private Animator anim;

        [SerializeField]
        private ParticleSystem correctParticle;
        [SerializeField]
        private ParticleSystem comboParticle;
        [SerializeField]
        private ParticleSystem bombParticle;

        //---Shade---
        [SerializeField]
        private Image shade;

        //---Wrong Color---
        private Color32 wrongBoardColor;
        private Color32 wrongRhombusColor;

        // ---Event---
        public OnBoardInactiveEvent onBoardInactive;

        public BoardAttr attr
        {
            get { return _attr; }
        }

        private void OnDestroy()
        {
            // Board Inactive Event
            if(onBoardInactive != null)
            {
                onBoardInactive.RemoveAllListeners();
            }
        }

        /// <summary>
        /// Creates the inactive event first, then wires the element's six callbacks to the handlers
        /// below, in the order SetupBoardElement expects.
        /// </summary>
        public void Init()
        {
            onBoardInactive = new OnBoardInactiveEvent();

            // The Animator is taken from the element object rather than this one. If it is
            // missing, this is only logged and anim stays unset.
            if(element != null && element.GetComponent<Animator>() != null)
            {
                anim = element.GetComponent<Animator>();
            }
            else
            {
                Debug.LogError("Error in getting Animator!");
            }

            if(gameObject.GetComponent<BoxCollider2D>() != null)
            {
                boxCollider = gameObject.GetComponent<BoxCollider2D>();
            }
            else
            {
                Debug.LogError("Error in getting Collider!");
            }

            element.Init();
            element.SetupBoardElement(PlayCorrectParticle, PlayComboParticle, TurnOffColliderAndRB, InactivateBoard, PlayBombParticle, BoardWrongChangeColor);
        }

        public void SetupBoard(BoardAttr boardAttr, Color32 boardColor, Color32 outerRhombusColor, Color32 innerRhombusColor)
        {
            this._attr = boardAttr;
            board.color = boardColor;
            outterRhombus.color = outerRhombusColor;
            innerRhombus.color = innerRhombusColor;

            // Non-bomb boards tint every arrow with the board color and turn each arrow parent by
            // 90 degrees per direction step. For example, a direction with enum value 3 gives a
            // 270 degree turn about Z. Rotate adds to the current rotation, so the result is
            // correct only if the arrow parent starts unrotated.
            if(_attr.isBomb == false)
            {
                for(int i = 0; i < arrows.Length; i++)
                {
                    arrows[i].color = boardColor;
                }
                arrowObjects = new GameObject[arrows.Length];
                for(int i = 0; i < arrowObjects.Length; i++)
                {
                    arrowObjects[i] = arrows[i].transform.parent.gameObject;
                    arrowObjects[i].transform.Rotate(0, 0, 90 * (int)boardAttr.direction);
                }
            }
            else
            {
                // Bomb boards keep the arrow references but deactivate the arrow parents, so no
                // arrow shows and the arrow colors are left as they were.
                arrowObjects = new GameObject[arrows.Length];
                for (int i = 0; i < arrowObjects.Length; i ++)
                {
                    arrowObjects[i] = arrows[i].transform.parent.gameObject;
                    arrowObjects[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Only stores the colors that BoardWrongChangeColor applies later; nothing changes on
        /// screen here.
        /// </summary>
        public void SetupWrongColor(Color32 _wrongBoard, Color32 _wrongRhombus)
        {
            wrongBoardColor = _wrongBoard;
            wrongRhombusColor = _wrongRhombus;
        }

        public void RemoveShade()
        {
            shade.gameObject.SetActive(false);
        }

        /// <summary>
        /// Maps the action to a trigger ending in l, r or c; any other value sets no trigger.
        /// </summary>
        public void PlayCorrectAnim(CorrectAction action)
        {
            switch(action)
            {
                case CorrectAction.left:
                    anim.SetTrigger("correct_l");
                    break;
                case CorrectAction.right:
                    anim.SetTrigger("correct_r");
                    break;
                case CorrectAction.click:
                    anim.SetTrigger("correct_c");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Uses the same mapping as PlayCorrectAnim, but with the combo triggers.
        /// </summary>
        public void PlayComboAnim(CorrectAction action)
        {
            switch (action)
            {
                case CorrectAction.left:
                    anim.SetTrigger("combo_l");
                    break;
                case CorrectAction.right:
                    anim.SetTrigger("combo_r");
                    break;
                case CorrectAction.click:
                    anim.SetTrigger("combo_c");
                    break;
                default:
                    break;
            }
        }

        public void PlayWrongAnim()
        {
            anim.SetTrigger("incorrect");
        }

        public void PlayBombAnim()
        {
            anim.SetTrigger("bomb");
        }
        
        // --- Event function ---

        private void PlayCorrectParticle()
        {
            correctParticle.Play();
        }

        private void PlayComboParticle()
        {
            comboParticle.Play();
        }

        private void PlayBombParticle()
        {
            bombParticle.Play();
        }

        /// <summary>
        /// Disabling the collider ends trigger contact with the platform, and a gravity scale of
        /// zero stops any further pull. Velocity that has already built up stays.
        /// </summary>
        private void TurnOffColliderAndRB()
        {
            boxCollider.enabled = false;
            boxCollider.gameObject.GetComponent<Rigidbody2D>().gravityScale = 0;
        }

        /// <summary>
        /// The board is deactivated before the event fires, so the listener (the presenter's
        /// SetUsedBoard) receives an inactive view that it can reparent.
        /// </summary>
        private void InactivateBoard()
        {
            gameObject.SetActive(false);
            if(onBoardInactive != null)
            {
                onBoardInactive.Invoke(this);
            }
        }

        /// <summary>
        /// Both rhombuses and every arrow take the wrong rhombus color, and the board takes the
        /// wrong board color; both colors come from SetupWrongColor.
        /// </summary>
        private void BoardWrongChangeColor()
        {
            outterRhombus.color = wrongRhombusColor;
            innerRhombus.color = wrongRhombusColor;
            board.color = wrongBoardColor;

            for(int i = 0; i < arrows.Length; i ++)
            {
                arrows[i].color = wrongRhombusColor;
            }
        }
    }
}
