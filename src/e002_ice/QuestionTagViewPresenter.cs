/*
 * Wraps a QuestionTagView. Init subscribes to the view's reset event, plays the tag's start
 * animation and blanks both texts, and reset clicks are then relayed through this presenter's own
 * onResetListener.
 */
using UnityEngine.Events;
using UnityEngine;

namespace e002_ice{

public class QuestionTagViewPresenter : GameViewPresenterBase {
	public QuestionTagView tagView;
	public OnResetClickedEvent onResetListener;

	public override void Init(){
		this.onResetListener = new OnResetClickedEvent();
		// Requires the view's Awake to have created its event; calling Init again would subscribe
		// ResetClicked a second time.
		this.tagView.onResetListener.AddListener(ResetClicked);
			
		TagStartAnim();
		
		SetAnswerText(string.Empty);
		SetQuestionText(string.Empty);

	}
	private void OnDestroy(){
		if(this.onResetListener != null){
			this.onResetListener.RemoveAllListeners();
		}
	}

	public void SetQuestionText(string _text){
		this.tagView.SetQuestionText(_text);
	}
	public void SetAnswerText(string _text){
		this.tagView.SetAnswerText(_text);
	}
	public void ResetClicked(Vector3 _pos){
		if(this.onResetListener != null){
			this.onResetListener.Invoke(_pos);
		}
	}
	/// <summary>
	/// Removes every listener on the view's event before destroying the view object.
	/// </summary>
	public void DestroyTag(){
		this.tagView.onResetListener.RemoveAllListeners();
		Destroy(this.tagView.gameObject);
	}
	public void TagTutStartAnim(){
		this.tagView.StartTutAnimation();
	}
	public void TagStartAnim(){
		this.tagView.StartAnimation();
	}
	public void TagEndAnim(){
		this.tagView.EndAnimation();
	}
	
}
}
