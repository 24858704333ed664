/*
 * Shows one tutorial goal in one of four states: not finished with a play button, finished with a
 * tick and replay, not finished with replay, or not opened with no buttons. Both buttons lead to
 * PlayTutorialButtonPress, which raises the goal's id through onPlayTutorBtnClick; Init must
 * create that event first. PlayFinishGoalAnim hides the tick and starts the "showTick" animation.
 * OnAfterDisplayAsFinishAnim then shows the tick, hides the not-finished mark and raises
 * onAfterDisplayAsFinishAnim.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TutorialGoalView : MonoBehaviour
{
	[SerializeField]private Text content;
	[SerializeField]private int id;

	[SerializeField]private GameObject bg;
	[SerializeField]private GameObject tick;
	[SerializeField]private GameObject notFinish;
	[SerializeField]private GameObject replay;
	[SerializeField]private GameObject play;
	[SerializeField]private Button replayBtn;
	[SerializeField]private Button playBtn;
	[SerializeField]private Animator anim;

	public GameCommonUI.OnPlayTutorialGoalBtnClickEvent onPlayTutorBtnClick;
	public UnityEvent onAfterDisplayAsFinishAnim;

	public void Init()
	{
		onPlayTutorBtnClick = new GameCommonUI.OnPlayTutorialGoalBtnClickEvent();
	}

	/// <summary>
	/// Clears listeners on the event created by Init.
	/// </summary>
	void OnDestroy()
	{
		if ( onPlayTutorBtnClick != null )
		{
			onPlayTutorBtnClick.RemoveAllListeners();
		}
	}

	public void DisplayAsNotFinish()
	{
		notFinish.SetActive( true );
		playBtn.onClick.RemoveAllListeners();
		playBtn.onClick.AddListener( PlayTutorialButtonPress );
		play.SetActive( true );
	}
		
	public void DisplayAsFinish()
	{
		tick.SetActive( true );
		replayBtn.onClick.RemoveAllListeners();
		replayBtn.onClick.AddListener( PlayTutorialButtonPress );
		replay.SetActive( true );
	}
		
	/// <summary>
	/// Keeps the not-finished mark but wires the replay button, unlike DisplayAsNotFinish, which
	/// uses play.
	/// </summary>
	public void DisplayAsNotFinishButWaitForAnim()
	{
		notFinish.SetActive( true );
		replayBtn.onClick.RemoveAllListeners();
		replayBtn.onClick.AddListener( PlayTutorialButtonPress );
		replay.SetActive( true );
	}

	public void DisplayAsNotOpened()
	{
		notFinish.SetActive( true );
		replay.SetActive( false );
		play.SetActive( false );
	}

	public void PlayFinishGoalAnim()
	{
		tick.SetActive( false );
		anim.SetTrigger( "showTick" );
	}

	public void ActiveBG( bool active = true )
	{
		bg.SetActive( active );
	}

	public void SetContentText( string text, int _id )
	{
		content.text = text;
		// The id stored here is the value raised on every button press.
		id = _id;
	}

	public void PlayTutorialButtonPress()
	{
		Debug.Log( "Goal View Invoke Button" );
		if ( onPlayTutorBtnClick != null )
			onPlayTutorBtnClick.Invoke( id );
	}

	public void SelectLevel()
	{
	}

	public void FinishSelectLevel()
	{
	}

	void OnAfterDisplayAsFinishAnim()
	{
		tick.SetActive(true);
		notFinish.SetActive(false);
		Debug.Log( "Finish Display as Finish Anim" );
		if ( onAfterDisplayAsFinishAnim != null )
		{
			onAfterDisplayAsFinishAnim.Invoke();
			Debug.Log( "Finish Display as Finish Anim & Invoke Events" );
		}
	}
}
