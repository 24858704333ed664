/*
 * Builds and clears the grid of GridView cells under gridGroup and forwards each item cell's click
 * to its own onGridClickedListener. Init destroys any earlier cells. CreateItem and CreateSpace
 * then add item cells and empty cells to listOfItems in call order. DropDownAnimation plays each
 * cell's drop-down in that same order, staggered by a short wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ELLEVO;

namespace m010_hiking{
	public class GridViewPresenter : GameViewPresenterBase {
		public OnGridClickedEvent onGridClickedListener;
		public GameObject gridGroup;
		public GameObject space;
		public List<Sprite> itemSprites; 
		public GridView labelViewPrefab;
		public List<GridView> listOfItems;
		public List<GameObject> listOfSpace;

		// Use this for initialization
		void Start () {
		}

		/// <summary>
		/// Returns the first cell whose itemId equals value, or the first cell when none matches.
		/// With an empty list the index [0] throws. Empty cells have itemId -1, so ReturnGrid(-1)
		/// finds the first empty cell.
		/// </summary>
		public GridView ReturnGrid (int value) {
			GridView returnValue = listOfItems[0];
			foreach (GridView _itemToCheck in listOfItems) {
				if (_itemToCheck.itemId == value) {
					return _itemToCheck;
				}
			}
			return returnValue;
		}

		public override void Init () {
			base.Init ();
			this.ResetLabel ();
			this.listOfItems = new List<GridView> ();
		}

		public void CreateItem (int location, int labelId) {
			GridView gv = Instantiate(this.labelViewPrefab, this.gridGroup.transform) as GridView;	
			// labelId indexes itemSprites, so it must be below that list's count.
			gv.InitAttr (location, labelId, this.itemSprites[labelId]);
			// Only item cells are subscribed; CreateSpace cells never forward clicks.
			gv.onGridClickedListener.AddListener(ClickedAction);

			this.listOfItems.Add (gv);
		}

		public IEnumerator DropDownAnimation () {			
			foreach (GridView _itemToDropDown in listOfItems) {
				_itemToDropDown.DropDownAnim ();
				// 1.5f/30f is 0.05 seconds between cells; the coroutine must be started by the
				// caller.
				yield return new WaitForSeconds(1.5f/30f);
			}
		}

		public void CreateSpace (int location) {
			GridView gv = GameObject.Instantiate(this.labelViewPrefab, this.gridGroup.transform) as GridView;	
			gv.InitEmpty (location);
			this.listOfItems.Add (gv);
		}

		/// <summary>
		/// Destroys every tracked cell and space object, then starts both lists empty. listOfSpace
		/// is walked only when listOfItems is non-null.
		/// </summary>
		public void ResetLabel() {
			if (this.listOfItems != null) {
				foreach (GridView _itemToDelete in this.listOfItems) {
					_itemToDelete.Delete ();
				}
				foreach (GameObject _spaceToDestroy in this.listOfSpace) {
					Destroy (_spaceToDestroy);
				}
			}
			this.listOfItems = new List<GridView>();
			this.listOfSpace = new List<GameObject>();
		}
		// Update is called once per frame
		void Update () {
		}

		private void ClickedAction(GridView lv, UnityEngine.Vector3 _pos) {
			if (this.onGridClickedListener != null) {
				this.onGridClickedListener.Invoke (lv, _pos);
			}
		}
	}
}
