/*
 * Drives one fish's Animator and tints its five part images. SetupFish stores the attribute and
 * applies the colors. The Play methods set the drag and match bools or the rotate, win and lose
 * triggers. Two private callbacks re-raise animation completion through UnityEvents that others
 * can hook. SaveAnimState and LoadAnimState take a snapshot of the animator's layer 0 state and
 * all its parameter values, and later restore it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using DG.Tweening;

namespace e012_otherhalf
{
	public class FishView : GameViewBase
	{
		/// <summary>
		/// Filled in Start; animatorParameters holds one saved value per entry, at the same index.
		/// </summary>
		AnimatorControllerParameter[] parameter;
		object[] animatorParameters;
		int currentAnimationState;
		float normalizedTime;
		
		[SerializeField] private Image tail;
		[SerializeField] private Image fin1;
		[SerializeField] private Image fin2;
		[SerializeField] private Image body;
		[SerializeField] private Image pattern;
        
        private Animator anim;
        public FishAttr attr;
        
        //Delegate Animation State Event
        public UnityEvent onAfterFishDisappear;
        public UnityEvent onAfterAnim;

        /// <summary>
        /// If no Animator is attached, anim stays null and Start throws on anim.parameters.
        /// </summary>
        void Awake()
        {
	        if (this.gameObject.GetComponent<Animator>() != null)
	        {
		        anim = this.gameObject.GetComponent<Animator>();
	        }
	        else
	        {
		        Debug.LogError("Cannot Get Animator!");
	        }
        }
        
        /// <summary>
        /// Runs after Awake has set anim; SaveAnimState and LoadAnimState need the arrays made
        /// here.
        /// </summary>
        void Start()
        {
	        parameter = anim.parameters;
	        animatorParameters = new object[parameter.Length];
        }

        //Set the color of the fish and remeber the attribute of each fish(to ensure that this fish need to be clear).
        public void SetupFish(FishAttr _attr, Sprite _pattern_img, Color32 _pattern, Color32 _body, Color32 _fin, Color32 _tail)
        {
	        this.attr = _attr;
	        this.tail.color = _tail;
	        // Both fins share one color.
	        this.fin1.color = _fin;
	        this.fin2.color = _fin;
	        this.body.color = _body;
	        this.pattern.color = _pattern;
	        this.pattern.sprite = _pattern_img;
        }
        
        //Show the fish is in dragging or not.
        public void PlayDragAnim(bool isDragging)
        {
	        // A bool rather than a trigger, so the drag pose holds until this is called again with
	        // false.
	        anim.SetBool("drag", isDragging);
        }
        
        //After Matching, the fish will be shown differently.
        public void PlayMatchAnim(bool isMatching)
        {
	        anim.SetBool("match", isMatching);
        }
        
        public void PlayRotateAnim()
        {
	        anim.SetTrigger("rotate");
        }

        public void PlayDisappearAnim(bool _isWin)
        {
	        if (_isWin)
	        {
		        anim.SetTrigger("win");
	        }
	        else
	        {
		        anim.SetTrigger("lose");
	        }
        }

        //Triggered by this gameObject.
        void OnAfterDisappearAnim()
        {
	        if (this.onAfterFishDisappear != null)
	        {
		        this.onAfterFishDisappear.Invoke();
	        }
        }

        void OnAfterAnim()
        {
	        if (this.onAfterAnim != null)
	        {
		        this.onAfterAnim.Invoke();
	        }
        }

        /// <summary>
        /// Records the layer 0 state hash and how far through its clip the state is, then each
        /// parameter's value by type. A trigger is read with GetBool, so a trigger that is set but
        /// not yet consumed is saved as true.
        /// </summary>
        public void SaveAnimState()
        {
	        AnimatorStateInfo animStateInfo = anim.GetCurrentAnimatorStateInfo(0);
	        currentAnimationState = animStateInfo.shortNameHash;
	        normalizedTime = animStateInfo.normalizedTime;

	        for (int i = 0; i < parameter.Length; i++)
	        {
		        if (parameter[i].type == AnimatorControllerParameterType.Bool)
		        {
			        animatorParameters[i] = anim.GetBool(parameter[i].name);
		        }
		        else if (parameter[i].type == AnimatorControllerParameterType.Float)
		        {
			        animatorParameters[i] = anim.GetFloat(parameter[i].name);
		        }
		        else if (parameter[i].type == AnimatorControllerParameterType.Int)
		        {
			        animatorParameters[i] = anim.GetInteger(parameter[i].name);
		        }
		        else if (parameter[i].type == AnimatorControllerParameterType.Trigger)
		        {
			        animatorParameters[i] = anim.GetBool(parameter[i].name);
		        }
	        }
        }
		
        public void LoadAnimState()
        {
	        // currentAnimationState keeps its default 0 until SaveAnimState runs, so calling this
	        // first does nothing.
	        if (currentAnimationState != 0)
	        {
		        for (int i = 0; i < parameter.Length; i++)
		        {
			        if (parameter[i].type == AnimatorControllerParameterType.Bool)
			        {
				        anim.SetBool(parameter[i].name, (bool)animatorParameters[i]);
			        }
			        else if (parameter[i].type == AnimatorControllerParameterType.Float)
			        {
				        anim.SetFloat(parameter[i].name, (float)animatorParameters[i]);
			        }
			        else if (parameter[i].type == AnimatorControllerParameterType.Int)
			        {
				        anim.SetInteger(parameter[i].name, (int)animatorParameters[i]);
			        }
			        else if (parameter[i].type == AnimatorControllerParameterType.Trigger)
			        {
				        // Only triggers that were pending when saved are fired again.
				        if ((bool) animatorParameters[i])
				        {
					        anim.SetTrigger(parameter[i].name);
				        }
			        }
		        }

		        // Jumps straight to the saved state at the saved point; for example,
		        // normalizedTime 0.5 resumes halfway through the clip.
		        anim.Play(currentAnimationState, 0, normalizedTime);
	        }
        }
	}
}
