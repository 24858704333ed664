/*
 * Builds and manages a grid of ice cubes laid out in columns. CreateColumn instantiates column
 * objects under horiGroup and appends a matching empty list to listOfIce. CreateCube then places a
 * cube into a column and records it in that column's list, so listOfIce[c] tracks the cubes held
 * by columns[c]. Init must run before CreateColumn, because it creates the listOfIce container and
 * the two events after clearing any earlier round. Each cube's click and collision are relayed
 * through this presenter's own events, and other methods remove matched cubes, spawn smoke or
 * snow, or release every cube to fall.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace e002_ice{

public class IceViewPresenter : GameViewPresenterBase
{
	// prefabs : prefab list
	public IceView iceCubePrefab;
	public GameObject columnPrefab;
	public GameObject horiGroup;
	public List<Sprite> iceFrontSprites;
	public List<Sprite> iceBGSprites;

	//vfx
	public Sprite bombPic;
    public SmokeView smoke;
	public GameObject snowParticle;
	/// <summary>
	/// Number of smoke copies spawned per bomb in SmokeAnimationForBomb.
	/// </summary>
	private int amtOfsmokeParticle = 8;
	public AudioClip bombAudio;
	public AudioClip dropAudio;

	// game_element : setup by script - tools
	[Header ("setup by Script")]
	public List<GameObject> columns; //the position of all instantiated prefab
	/// <summary>
	/// The outer index is the column number, matching columns; each inner list holds that column's
	/// cubes in creation order.
	/// </summary>
	public List<List<IceView>> listOfIce;

	public OnIceClickedEvent onIceClickedListener;
	public OnIceCollidedEvent onCollidedListener;

	/// <summary>
	/// value selects the sprite pair from iceBGSprites and iceFrontSprites, so it must be a valid
	/// index in both lists; for example, value 2 uses element 2 of each. columnNo must be an index
	/// already created by CreateColumn, and index is passed through to the cube's init unchanged.
	/// </summary>
	public void CreateCube(int columnNo, int value, bool bomb, int index = 0){
		IceView ice = Instantiate(iceCubePrefab, columns[columnNo].transform);
		listOfIce[columnNo].Add(ice);
		int spriteNo = value;
		if(bomb){
			ice.InitBombIce(index, spriteNo, iceBGSprites[spriteNo],iceFrontSprites[spriteNo],bombPic);
		}
		else{
			ice.InitIce(index, spriteNo, iceBGSprites[spriteNo],iceFrontSprites[spriteNo]);
		}
		ice.onClickedListener.AddListener(ClickedAction);
		ice.onCollidedListener.AddListener(IceDropDown);
	}
	/// <summary>
	/// Replaces columns with a new list but appends to listOfIce, so listOfIce must exist and be
	/// empty for the indexes to line up; with 3 columns, columns[0..2] pair with listOfIce[0..2].
	/// </summary>
	public void CreateColumn(int _totalColumns){
		columns = new List<GameObject>();
		for (int j = 0; j < _totalColumns; j++){
			columns.Add(Instantiate(columnPrefab, horiGroup.transform));
			List<IceView> ivList = new List<IceView>();
			listOfIce.Add(ivList);
		}
	}

	/// <summary>
	/// For each given cube, searches the columns, plays its destroy animation and removes it from
	/// the first column that holds it; cubes found in no column are skipped silently.
	/// </summary>
	public void DeleteIceFromList(List<IceView> list_iv){
		for (int i = 0; i < list_iv.Count; i++){
			for (int j = 0; j < listOfIce.Count; j++){
				if(listOfIce[j].Contains(list_iv[i])){
					list_iv[i].DestroyIceAnimation();
					listOfIce[j].Remove(list_iv[i]);
					break;
				}
			}
		}
	}
	public void SmokeAnimationForBomb(IceView iv){
		for (int i = 0; i < amtOfsmokeParticle; i++){
			GameObject g = Instantiate(smoke.gameObject);
			g.transform.position = iv.gameObject.transform.position;
			// Parents each puff three levels above the cube, so it sits outside the cube's column;
			// the cube must have that many ancestors.
			g.transform.parent = iv.gameObject.transform.parent.parent.parent;
			g.transform.localScale = new Vector3(1,1,1);
		}
	}
	/// <summary>
	/// Forwards a cube's click, with its position, to this presenter's own listeners.
	/// </summary>
	private void ClickedAction(IceView iv, Vector3 _pos){
		if(onIceClickedListener != null){
			onIceClickedListener.Invoke(iv, _pos);
		}
	}	
	private void IceDropDown(){
		if(onCollidedListener != null){
			onCollidedListener.Invoke();
		}
	}	

	/// <summary>
	/// Starts destroy animations on listed cubes, then always replaces listOfIce with a fresh empty
	/// list, even when it was null.
	/// </summary>
	public void ResetList(){
		if(listOfIce != null){
			for (int j = 0; j < listOfIce.Count; j++){
				for (int i = 0; i < listOfIce[j].Count; i++){
					listOfIce[j][i].DestroyIceAnimation();
					listOfIce[j].RemoveAt(i);
					break;
				}
			}
		}
		listOfIce = new List<List<IceView>>();

	}
	/// <summary>
	/// Destroys each column object; the columns list itself is only replaced on the next
	/// CreateColumn.
	/// </summary>
	public void ResetColumn(){
		if(columns != null){
			for (int i = 0; i < columns.Count; i++){
				Destroy(columns[i].gameObject);
			}
		}
	}
	public void DropAllIce(){
		foreach (var i_list in listOfIce) {
			foreach (var item in i_list) {
				// Clearing all constraints lets each cube move and rotate, and a random push of up
				// to 1250 on each axis scatters them.
				item.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
				item.GetComponent<Rigidbody2D>().AddForce(new Vector2(Random.Range(-1250f,1250f),Random.Range(-1250f,1250f)));
			}
		}
	}
	/// <summary>
	/// Hides every cube and emits eight snow particles parented to each one; all spawning happens
	/// in a single frame before the one yield.
	/// </summary>
	public IEnumerator SnowOnAllIce(){
		int amtOfsmokeParticle = 8;
		foreach (var i_list in listOfIce) {
			foreach (var item in i_list) {
				item.InvisibleIce();
				for (int i = 0; i < amtOfsmokeParticle; i++){
					var g = Instantiate(snowParticle,item.transform);
					g.GetComponent<Rigidbody2D>().AddForce (new Vector2(
						UnityEngine.Random.Range(-100f,100f), UnityEngine.Random.Range(100f,2500f)
					));
					// Gravity and drag make each particle rise from its upward push of 100 to
					// 2500, then fall back with some sideways drift.
					g.GetComponent<Rigidbody2D>().gravityScale =1;
					g.GetComponent<Rigidbody2D>().drag = 1;
					g.transform.localScale = Vector3.one*0.13f;
					Rigidbody2D ri = g.GetComponent<Rigidbody2D>();
					ri.AddForce(new Vector2(Random.Range(-50f,50f), 0));

				}
			}
		}
		yield return null;
	}

	/// <summary>
	/// Clears any earlier round first; the events are created anew, so listeners added before Init
	/// are lost.
	/// </summary>
	public override void Init(){
		ResetList();
		ResetColumn();
		
		listOfIce = new List<List<IceView>>();

		this.onIceClickedListener = new OnIceClickedEvent();
		this.onCollidedListener = new OnIceCollidedEvent();
	}

	private void OnDestroy(){
		if(this.onIceClickedListener != null){
			this.onIceClickedListener.RemoveAllListeners();
		}
		if(this.onCollidedListener != null){
			this.onCollidedListener.RemoveAllListeners();
		}
	}

}
}
