/*
 * Builds a board of 19 star slots in five rows, then spawns, animates and removes star views in
 * those slots. Init clears any earlier rows and slots, instantiates row objects under the vertical
 * group and fills them with 3, 4, 5, 4 and 3 slot objects. It then reorders the slots into a flat
 * array, so that a 1-based star index always maps to the same slot. Spawned stars are kept in a
 * shared list that the animation triggers and RemoveStars walk, and each star's click is re-raised
 * through this presenter's event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
namespace m013_clickbyorder
{
	public class StarViewPresenter : GameViewPresenterBase
	{
		public GameObject verticalGroups;
		public GameObject horiGroupPrefab;
		public GameObject starsParentPrefab;
		public StarView[] redStarsPrefab;
		public StarView[] blueStarsPrefab;
		public AudioClip starCreated;
		public void Init()
		{
			base.Init();
			ResetAllList();

			rawListOfStarsParent = new List<List<GameObject>>();
			arrangedListOfStarsParent = new GameObject[19];

			listOfHori = new List<GameObject>();
			listOfExistStars = new List<StarView>();
			CreateRows(5);
			for (int i = 1 ; i <= 5 ; i++)
			{
				rawListOfStarsParent.Add(new List<GameObject>());
				// 5 - |3 - i| gives 3, 4, 5, 4 and 3 slots for i = 1 to 5, which is 19 in total
				// and matches the arranged array size.
				CreateStarsParentInTheRow((5 - Mathf.Abs(3 - i)),i-1);
			}
			ArrangeStarsParent();
		}


		#region Arrange star parent and Var
		[Header("Setup by script")]
		public List<GameObject> listOfHori;

		//(original arrange) from bottom to row top
		public GameObject[] arrangedListOfStarsParent;
		public List<List<GameObject>> rawListOfStarsParent;

		public List<StarView> listOfExistStars;

		public OnStarClickedEvent onStarClicked;
		/// <summary>
		/// Inner slots come first: each row from the last created to the first, without its end
		/// slots, giving 1+2+3+2+1 = 9 slots. Then come the end slots of the 3-slot rows, of the
		/// 4-slot rows and of the middle row, filling indices 9 to 18.
		/// </summary>
		private void ArrangeStarsParent()
		{
			int newRowNo = 0;
			for (int i = 5 ; i > 0 ; i--)
			{
				for (int j = 1 ; j <=  (3- Mathf.Abs(i-3)) ; j++)
				{
					arrangedListOfStarsParent[newRowNo++] = (rawListOfStarsParent[i - 1][j]);
				}
			}
			for (int i = 5; i > 0; i =  i - 4)
			{
				for (int j = 0; j < 3; j=j+2)
				{
					arrangedListOfStarsParent[newRowNo++] = (rawListOfStarsParent[i - 1][j]);
				}
			}
			for (int i = 4; i > 0; i = i - 2)
			{
				for (int j = 0; j < 4; j=j+3)
				{
					arrangedListOfStarsParent[newRowNo++] = (rawListOfStarsParent[i - 1][j]);
				}
			}
			for (int j = 0; j < 5; j = j + 4)
			{
				arrangedListOfStarsParent[newRowNo++] = (rawListOfStarsParent[2][j]);
			}
		}
		private void CreateRows(int amtOfRows)
		{
			for (int i = 0; i < amtOfRows; i++)
			{
				GameObject temp = Instantiate(horiGroupPrefab, verticalGroups.transform);
				listOfHori.Add(temp);
			}
		}
		private void CreateStarsParentInTheRow(int amtOfStars,int rowNo)
		{
			
			for (int i = 0; i < amtOfStars; i++)
			{
				GameObject temp = Instantiate(starsParentPrefab, listOfHori[rowNo].transform);
				rawListOfStarsParent[rowNo].Add(temp);
			}
		}
		#endregion

		#region UpdateUI

		public IEnumerator CreateStarsInTheParent(bool isRed, int colorTone,int index,int _combo)
		{
			StarView prefab;
			if (isRed)
			{
				// colorTone wraps around, so with 3 prefabs a tone of 4 uses prefab 1.
				prefab = redStarsPrefab[colorTone % redStarsPrefab.Length];
			}	
			else
			{
				prefab = blueStarsPrefab[colorTone % blueStarsPrefab.Length];
			}
			
			// index is 1-based, so index 1 lands in slot 0, the first inner slot of the last row.
			StarView temp = Instantiate(prefab, arrangedListOfStarsParent[index - 1].transform);


			temp.CreateStar(index);
			temp.CurrentCombo(_combo);
			// Clearing first leaves this presenter's handler as the only listener on the star.
			temp.onStarClicked.RemoveAllListeners();
			temp.onStarClicked.AddListener(StarClicked);
			listOfExistStars.Add(temp);
			// A caller that yields on this coroutine resumes only after the star's appear
			// animation has finished.
			while (!temp.appearAnimFinished)
			{
				yield return new WaitForEndOfFrame();
			}
			
			yield return null;
		}
		

		public void StartAnimTrigger()
		{
			foreach (var item in listOfExistStars)
			{
				item.StartAnim();
			}
		}
		public void LostGameDisappearAnimTrigger()
		{
			foreach (var item in listOfExistStars)
			{
				item.IncorrectAnim();
			}
		}
		public void StarClicked(StarView sv, PointerEventData data)
		{
			onStarClicked.Invoke(sv, data);
		}

		public void RemoveStars()
		{
			foreach (var item in listOfExistStars)
			{
				Destroy(item.gameObject);
			}
			listOfExistStars = new List<StarView>();
		}

		#endregion

		private void OnDestroy()
		{
			onStarClicked.RemoveAllListeners();
		}

		public void ResetAllList()
		{
			// The guards skip destruction when a container has not been created yet.
			if (arrangedListOfStarsParent != null)
			{
			foreach (var item in arrangedListOfStarsParent)
			{
				Destroy(item);
			}
			}
			rawListOfStarsParent = new List<List<GameObject>>();
			arrangedListOfStarsParent = new GameObject[19];
			if (listOfHori != null)
			{
			foreach (var i in listOfHori)
			{
				Destroy(i);
			}
			}
			listOfHori = new List<GameObject>();
		}

	}

}
