/*
 * Creates fish group views from a prefab and files each one twice: by type index into fixed-size
 * arrays, and into one list in creation order. It relays every group's pointer and drag events
 * through its own events, so one set of listeners serves all groups. Init must run first to create
 * the events, then SetupFishGroupArrays to size the arrays, and only then CreateFishGroup, since
 * filing into the zero-length arrays from Init throws. DisappearAllFishGroups plays every exit
 * animation and reports completion through the last group only.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace e012_otherhalf
{ 
	public class FishGroupViewPresenter : GameViewPresenterBase 
	{
		[SerializeField] private FishGroupView fishGroupViewPrefab;

		//CallBack Event
		public OnFishGroupPointerDownEvent onFishGroupPointerDown;
		public OnFishGroupPointerUpEvent onFishGroupPointerUp;
		public OnFishGroupBeginDragEvent onFishGroupBeginDrag;
		public OnFishGroupDragEvent onFishGroupDrag;
		public OnFishGroupEndDragEvent onFishGroupEndDrag;

		//Delegate Event
		public UnityEvent onFishGroupsDisappearEnd;
		public UnityEvent onFishDisappearEnd;

		//FishGroupPool
		private FishGroupView[] freeFishGroupArray;
		private FishGroupView[] rotateFishGroupArray;
		private FishGroupView[] shiftFishGroupArray;
		private FishGroupView[] lockedFishGroupArray;
		/// <summary>
		/// Indexed by type index: slot 0 free, 1 rotate, 2 shift, 3 locked, as wired in
		/// SetupFishGroupArrays. Each slot is the same array object as its named field, so a write
		/// through either one is seen by both.
		/// </summary>
		private FishGroupView[][] totalFishGroupArray;
		/// <summary>
		/// Next free slot for each type index, which also equals how many groups of that type have
		/// been filed.
		/// </summary>
		private int[] totalFishGroupArrayCounter;
		
		/// <summary>
		/// Every created group in creation order, whatever its type; DisappearAllFishGroups walks
		/// this list.
		/// </summary>
		public List<FishGroupView> totalFishGroupList;

		//Audio
		[Header("Audio")]
		public AudioClip dragEndSound;
		public AudioClip fishDisappearSound;
		public AudioClip pressObjectSound;

		//pool-related setup
		[Header("Pool Setting")]
		public Sprite[] fishGroupTypePic;

		//this function will be called by GameManagement script. Put the related delegate function(callback) in order to deal with the input based on different circumstances.
		public override void Init()
		{
			base.Init();
			
			onFishGroupPointerDown = new OnFishGroupPointerDownEvent();
			onFishGroupPointerUp = new OnFishGroupPointerUpEvent();
			onFishGroupBeginDrag = new OnFishGroupBeginDragEvent();
			onFishGroupDrag = new OnFishGroupDragEvent();
			onFishGroupEndDrag = new OnFishGroupEndDragEvent();

			rotateFishGroupArray = new FishGroupView[0];
			shiftFishGroupArray = new FishGroupView[0];
			freeFishGroupArray = new FishGroupView[0];
			lockedFishGroupArray = new FishGroupView[0];
			totalFishGroupArray = new FishGroupView[0][];
			totalFishGroupArrayCounter = new int[0];
			
            totalFishGroupList = new List<FishGroupView>();
		}

		/// <summary>
		/// Sizes each typed array to the exact count of groups of that type; filing one more than
		/// that count throws IndexOutOfRangeException. For example, with _rotateNum 2 the third
		/// rotate group fails at slot 2. The outer array gets one slot per FishGroupType value, but
		/// only slots 0 to 3 are filled. Calling this again starts the counters and the list fresh.
		/// </summary>
		public void SetupFishGroupArrays(int _rotateNum, int _shiftNum, int _freeNum, int _lockNum)
		{
			rotateFishGroupArray = new FishGroupView[_rotateNum];
			shiftFishGroupArray = new FishGroupView[_shiftNum];
			freeFishGroupArray = new FishGroupView[_freeNum];
			lockedFishGroupArray = new FishGroupView[_lockNum];
			totalFishGroupArray = new FishGroupView[System.Enum.GetValues(typeof(FishGroupType)).Length][];
			totalFishGroupArray[0] = freeFishGroupArray;
			totalFishGroupArray[1] = rotateFishGroupArray;
			totalFishGroupArray[2] = shiftFishGroupArray;
			totalFishGroupArray[3] = lockedFishGroupArray;
			
			totalFishGroupArrayCounter = new int[System.Enum.GetValues(typeof(FishGroupType)).Length];

			for (int i = 0; i < totalFishGroupArrayCounter.Length; i++)
			{
				totalFishGroupArrayCounter[i] = 0;
			}
			
            totalFishGroupList = new List<FishGroupView>();
		}

		//The function used to clear all the listener when destory the gameObj.
		void OnDestroy()
		{
			onFishGroupPointerDown.RemoveAllListeners();
			onFishGroupPointerUp.RemoveAllListeners();
			onFishGroupBeginDrag.RemoveAllListeners();
			onFishGroupDrag.RemoveAllListeners();
			onFishGroupEndDrag.RemoveAllListeners();
		}

		#region Rewrite the function for listening the child's callBack event call.
		
		void OnFishGroupPointerDown(bool _bool, FishGroupView _fgView , PointerEventData _data)
		{
			if (this.onFishGroupPointerDown != null)
			{
				this.onFishGroupPointerDown.Invoke(_bool, _fgView, _data);
			}
		}

		void OnFishGroupPointerUp(bool _bool, FishGroupView _fgView, PointerEventData _data)
		{
			if (this.onFishGroupPointerUp != null)
			{
				this.onFishGroupPointerUp.Invoke(_bool, _fgView,_data);
			}
		}

		void OnFishGroupBeginDrag(PointerEventData _data, FishGroupView _fgView)
		{
			if (this.onFishGroupBeginDrag != null)
			{
				onFishGroupBeginDrag.Invoke(_data, _fgView);
			}
		}

		void OnFishGroupDrag(PointerEventData _data , FishGroupView _fgView)
		{
			if (onFishGroupDrag != null)
			{
				onFishGroupDrag.Invoke(_data, _fgView);
			}
		}

		void OnFishGroupEndDrag(PointerEventData _data, FishGroupView _fgView , RectTransform _rect)
		{
			if (onFishGroupEndDrag != null)
			{
				onFishGroupEndDrag.Invoke(_data, _fgView ,_rect);
			}
		}
		#endregion

		//Create a new FishGroupObj.
		public void CreateFishGroup(FishGroupAttr _attr, GridView targetGrid)
		{
			// Parented to the grid so it sits in that cell, and recorded as the grid's
			// fishGroupView.
			FishGroupView tempFishGroup = Instantiate(fishGroupViewPrefab, targetGrid.transform);
			targetGrid.fishGroupView = tempFishGroup;
			// fishGroupTypeIndex selects both this sprite and the typed array, so it must be below
			// the length of fishGroupTypePic and follow the slot order set in
			// SetupFishGroupArrays.
			tempFishGroup.CreateFishGroup(_attr, fishGroupTypePic[_attr.fishGroupTypeIndex]);
			
			AssignFishGroupByType(tempFishGroup, _attr.fishGroupTypeIndex);
			AssignInputEvent(tempFishGroup);
		}
		
		//In order to receive the callBack call from the child gameObj, we have to assign the behavior(by delegate) before initiate the objs.
		//These functions(callBack) will be triggered only if the listener is sucessfully set.
		
		void AssignInputEvent(FishGroupView tempFishGroup)
		{
			// Routing each child's events to these relays lets listeners on the presenter events
			// hear every group, with the group passed as an argument.
			tempFishGroup.onFishGroupPointerDownListener.AddListener(OnFishGroupPointerDown);
			tempFishGroup.onFishGroupPointerUpListener.AddListener(OnFishGroupPointerUp);
			tempFishGroup.onFishGroupBeginDragListener.AddListener(OnFishGroupBeginDrag);
			tempFishGroup.onFishGroupDragListener.AddListener(OnFishGroupDrag);
			tempFishGroup.onFishGroupEndDragListener.AddListener(OnFishGroupEndDrag);
		}

		//Sort the fishGroupObj into the array with their type.
		public void AssignFishGroupByType(FishGroupView _tempFishGroup, int fishGroupTypeIndex)
		{
			// Stores at the current counter, then advances it, so groups of one type fill slots 0,
			// 1, 2 in creation order.
			totalFishGroupArray[fishGroupTypeIndex][totalFishGroupArrayCounter[fishGroupTypeIndex]] = _tempFishGroup;
			totalFishGroupArrayCounter[fishGroupTypeIndex]++;
			totalFishGroupList.Add(_tempFishGroup);
		}
		
		//Make all the fishGroup disAppear.
		public void DisappearAllFishGroups(bool _isWin)
		{
			for (int i = 0; i < totalFishGroupList.Count; i++)
			{
				// Only the last group gets completion hooks, so onFishGroupsDisappearEnd fires
				// when that group's disappear finishes. An empty list plays nothing and never
				// raises it.
				if (i == (totalFishGroupList.Count - 1))
				{
					// Clearing first keeps repeated calls from stacking listeners that would raise
					// the end events more than once.
					totalFishGroupList[i].onAfterDisappear.RemoveAllListeners();
					totalFishGroupList[i].onAfterDisappear.AddListener(() =>
					{
						if (this.onFishGroupsDisappearEnd != null)
						{
							this.onFishGroupsDisappearEnd.Invoke();
						}
					});
					
					// The last group must hold at least one fish; with none, the index is -1 and
					// the lookup throws.
					int lastFishIndex = totalFishGroupList[i].fish.Count - 1;
					
					totalFishGroupList[i].fish[lastFishIndex].onAfterFishDisappear.RemoveAllListeners();
					totalFishGroupList[i].fish[lastFishIndex].onAfterFishDisappear.AddListener(() =>
					{
						if (this.onFishDisappearEnd != null)
						{
							this.onFishDisappearEnd.Invoke();
						}
					});
				}
				
				// Every group, the last one included, plays its disappear trigger, and each of its
				// fish plays the win or lose trigger chosen by _isWin.
				totalFishGroupList[i].DisappearAnim();
				
				for (int j = 0; j < totalFishGroupList[i].fish.Count; j++)
				{
					totalFishGroupList[i].fish[j].PlayDisappearAnim(_isWin);
				}
			}
		}
	}
}
