/*
 * Shows one hint icon, either filled with a sprite or tinted with a color, and plays its appear,
 * correct and incorrect triggers. It hands its own removal to whoever listens on onDestroyHint.
 * Either SetImage overload must run before any trigger method, because that is where the Animator
 * is fetched.
 */
using UnityEngine;
using UnityEngine.UI;

namespace v009_cantseeme {
    public class HintView : GameViewBase
    {
        public Image hintImage;
        private Animator _anim;

        public OnDestroyHintEvent onDestroyHint;

        // Start is called before the first frame update
        void Start()
        {
            
        }

        public void SetImage(Sprite _spriteToShow)
        {
            hintImage.sprite = _spriteToShow;
            _anim = GetComponent<Animator>();
        }

        public void SetImage(Color _color)
        {
            hintImage.color = _color;
            _anim = GetComponent<Animator>();
        }

        public void Play()
        {
            _anim.SetTrigger("appear");
        }

        public void PlayCorrectAnim()
        {
            _anim.SetTrigger("correct");
        }

        public void PlayIncorrectAnim()
        {
            _anim.SetTrigger("incorrect");
        }

        /// <summary>
        /// Destroys nothing itself; HintViewPresenter.DestroyHint, when attached, removes this view
        /// from its list and destroys it.
        /// </summary>
        public void DestroyGameObject()
        {
            onDestroyHint.Invoke(this);
        }

        // Update is called once per frame
        void Update()
        {
            
        }
        
        
    }
}
