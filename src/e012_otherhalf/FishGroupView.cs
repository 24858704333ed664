using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;
using Random = UnityEngine.Random;

namespace e012_otherhalf
{
	/// <summary>
	/// View for one fish group in a grid cell; forwards pointer and drag input to its listeners and
	/// plays the group's animator triggers.
	/// </summary>
	public class FishGroupView : GameViewBase
	{
		/// <summary>
		/// Cached in Start from the animator; SaveAnimState stores one value per entry at the same
		/// index.
		/// </summary>
		AnimatorControllerParameter[] parameter;
		object[] animatorParameters;
		int currentAnimationState;
		float normalizedTime;
		
		public List<FishView> fish;
		public Image fishGroupTypeImage;
		public GameObject dropAnimPrefab;
		
		private Animator anim;
		[SerializeField]
		private Animator iconAnim;

		[Header("Setup by script")] 
		public float startTouchTime;
		public Vector3 startTouchPos;
		public int startGridIndex;
		public Transform parentToReturn;

		private FishGroupAttr _attr;
		public FishGroupAttr attr
		{
			get { return _attr; }
		}

		//CallBack Event
		public OnFishGroupPointerDownEvent onFishGroupPointerDownListener;
		public OnFishGroupPointerUpEvent onFishGroupPointerUpListener;
		public OnFishGroupBeginDragEvent onFishGroupBeginDragListener;
		public OnFishGroupDragEvent onFishGroupDragListener;
		public OnFishGroupEndDragEvent onFishGroupEndDragListener;

		//Delegate Event.
		public UnityEvent onAfterDisappear;
		public UnityEvent onAfterAnim;
		
		// Start is called before the first frame update
		void Start()
		{
			base.Start();
			
			if (this.GetComponent<Animator>() != null)
			{
				anim = this.GetComponent<Animator>();
			}
			else
			{
				Debug.LogError("Cannot Find Animator!");
			}

			rotating = false;
			
			// This runs even when no Animator was found, so a missing Animator fails here right
			// after the logged error.
			parameter = anim.parameters;
			animatorParameters = new object[parameter.Length];
		}

		// Update is called once per frame
		void Update()
		{}

		//The function used to clear all the listener when destory the gameObj.
		void OnDestroy()
		{
			onFishGroupPointerDownListener.RemoveAllListeners();
			onFishGroupPointerUpListener.RemoveAllListeners();
			onFishGroupBeginDragListener.RemoveAllListeners();
			onFishGroupDragListener.RemoveAllListeners();
			onFishGroupEndDragListener.RemoveAllListeners();
		}

		//Setup the fishGroup with the given attribute and type picture.
		public void CreateFishGroup(FishGroupAttr fgAttr, Sprite pic)
		{
			// The type enum is rebuilt from fishGroupTypeIndex, so the index must be a valid
			// FishGroupType value.
			this._attr = fgAttr;
			this._attr.fishGroupType = (FishGroupType) fgAttr.fishGroupTypeIndex;
			this.fishGroupTypeImage.sprite = pic;
		}

		//re-write the function for the virtual function call to notify the event triggered.
		//Used for dealing with the delegate function when the event triggered.

		protected override void OnPointerDownDelegate(PointerEventData data)
		{
			if (this.onFishGroupPointerDownListener != null)
			{
				this.onFishGroupPointerDownListener.Invoke(true, this, data);
			}
		}

		protected override void OnPointerUpDelegate(PointerEventData data)
		{
			if (this.onFishGroupPointerUpListener != null)
			{
				this.onFishGroupPointerUpListener.Invoke(false, this, data);
			}
		}

		protected override void OnBeginDragDelegate(PointerEventData data)
		{
			if (onFishGroupBeginDragListener != null)
			{
				onFishGroupBeginDragListener.Invoke(data, this);
			}
		}

		protected override void OnPointerDragDelegate(PointerEventData data)
		{
			if (onFishGroupDragListener != null)
			{
				onFishGroupDragListener.Invoke(data, this);
			}
		}

		protected override void OnEndDragDelegate(PointerEventData data)
		{
			if (onFishGroupEndDragListener != null)
			{
				onFishGroupEndDragListener.Invoke(data, this, this.gameObject.GetComponent<RectTransform>());
			}
		}
		
		//These are Animation Triggered commands.
		//The input command will start certain events.

		//rotate the position of all the fish in the fishGroup
		bool rotating;
		private int pendingTurns;
		/// <summary>
		/// Turns the group a quarter turn clockwise and shifts the fish list by one, so the list
		/// order follows the new positions.
		/// </summary>
		public void Rotate(bool playAnim = true)
		{
			if (playAnim == false)
			{
				this.gameObject.GetComponent<RectTransform>().Rotate(Vector3.back,90);
			}
			else
			{
				anim.SetTrigger("rotate");
				
				RuntimeAnimatorController ac = anim.runtimeAnimatorController;
				// The tween takes as long as the first clip in the controller, not the rotate clip
				// itself.
				float waitToRotate = ac.animationClips.First().length;

				// While a turn is running, the extra trigger and fish animations still play and
				// the list still shifts, and the extra turn is queued to run after the current tween.
				if (rotating == false)
				{
					rotating = true;
					StartCoroutine(_Rotate(Vector3.back * 90 ,waitToRotate));
				}
				else
				{
					pendingTurns++;
				}
				
				for (int i = 0; i < fish.Count; i++)
				{
					fish[i].PlayRotateAnim();
				}
			}

			// The last fish moves to the front, e.g. [a,b,c,d] becomes [d,a,b,c]; an empty list
			// throws here.
			FishView tempFish = fish[fish.Count - 1];
			fish.RemoveAt(fish.Count - 1);
			fish.Insert(0 ,tempFish);
		}
		
		IEnumerator _Rotate(Vector3 byAngles, float inTime) {
			if (rotating)
			{
				var fromAngle = transform.rotation;
				var toAngle = Quaternion.Euler(transform.eulerAngles + byAngles);
				// t grows by deltaTime/inTime each frame; the final assignment below snaps to the
				// exact angle that stepping can miss.
				for (var t = 0f; t <= 1; t += Time.deltaTime / inTime) {
					transform.rotation = Quaternion.Slerp(fromAngle, toAngle, t);
					yield return null;
				}
				transform.rotation = toAngle;
				if (pendingTurns > 0)
				{
					pendingTurns--;
					StartCoroutine(_Rotate(byAngles, inTime));
				}
				else
				{
					rotating = false;
				}
			}
		}
		
		//drag the fishGroupObj to follow the position of cursor.
		public void Drag(PointerEventData data)
		{
			Vector3 cursorPos = Camera.main.ScreenToWorldPoint(data.position);
			this.transform.position = cursorPos;
			
			// Z is zeroed on the anchored position, because the world point from the camera keeps
			// the camera's depth.
			Vector3 posToTrans = this.GetComponent<RectTransform>().anchoredPosition3D;
			Vector3 finalPos = new Vector3(posToTrans.x, posToTrans.y, 0);
			
			this.gameObject.GetComponent<RectTransform>().anchoredPosition3D = finalPos;
		}
		
		//shift the fishGroupObj from a grid to a new one.
		//After being shift, this fishGroup will also changed the belonging GridPosIndex.
		public void Shift(GridView targetGrid, bool playAnim)
		{
			if (playAnim)
			{
				anim.SetTrigger("dragEnd");

				for (int i = 0; i < fish.Count; i++)
				{
					fish[i].PlayDragAnim(false);
				}
			}

			// After reparenting the group sits at the target grid's centre, and its grid index is
			// updated to match.
			this.transform.SetParent(targetGrid.transform);
			this._attr.belongingGridIndex = targetGrid.attr.gridIndex;
			this.transform.localPosition = Vector3.zero;
		}

		public void DropAnim()
		{
			GameObject skillAnimObj = Instantiate(dropAnimPrefab, this.transform);
			Animator skillAnim = skillAnimObj.GetComponent<Animator>();
			skillAnim.SetTrigger("drop");

			// The drop effect instance is destroyed after one second whatever its clip length.
			Destroy(skillAnimObj, 1);
		}
		
		public void WrongActionAnim()
		{
			anim.SetTrigger("wrongAction");
		}
		
		public void BeginDragAnim()
		{
			anim.SetTrigger("dragStart");

			for (int i = 0; i < fish.Count; i++)
			{
				fish[i].PlayDragAnim(true);
			}
		}

		public void DisappearAnim()
		{
			anim.SetTrigger("disappear");
		}

		public void BlinkTypeIcon(bool blink)
		{
			if (blink)
			{
				iconAnim.SetTrigger("play");
			}
			else
			{
				iconAnim.SetTrigger("stop");
			}
		}

		//return the belonging grid index to detect the current location of this fishGroup.
		public int GetBelongingGridIndex()
		{
			return this._attr.belongingGridIndex;
		}

		public FishGroupType GetFishGroupType()
		{
			return _attr.fishGroupType;
		}
		
		//After Disappear this fishGroup will send this message to notify the GameManagement that this object is prepared to be destory.
		private void OnAfterDisappear()
		{
			if (this.onAfterDisappear != null)
			{
				this.onAfterDisappear.Invoke();
			}
		}

		private void AfterRotateAnim()
		{
			if (this.onAfterAnim != null)
			{
				this.onAfterAnim.Invoke();
			}
		}

		/// <summary>
		/// Stores the base layer state, its time, and every parameter value so LoadAnimState can
		/// resume it.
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
					// Triggers are read as bools, so a trigger still pending at save time is fired
					// again on load.
					animatorParameters[i] = anim.GetBool(parameter[i].name);
				}
			}
		}
		
		public void LoadAnimState()
		{
			// A zero hash means nothing was saved yet, so loading does nothing.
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
						if ((bool)animatorParameters[i])
						{
							anim.SetTrigger(parameter[i].name);
						}
					}
				}

				anim.Play(currentAnimationState, 0, normalizedTime);
			}
		}
	}
}
