/*
 * Drives a question-and-answer tag. It caches its Animator, Button and Text components, exposes
 * animation triggers and text setters, and turns reset-button clicks into an onResetListener event
 * carrying the pointer position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

namespace e002_ice{
public class QuestionTagView : GameViewBase {
	public GameObject reset;
	public GameObject question;
	public GameObject answer;
	public GameObject TutHintBox;
	public OnResetClickedEvent onResetListener;

	private Button resetButton;
	private Text questionText;
	private Text answerText;

	private Animator anim;

	/// <summary>
	/// Creates onResetListener here, so any presenter that subscribes in its own Init relies on
	/// Awake having run first. Existing button listeners are cleared so ResetClick is bound only
	/// once.
	/// </summary>
	private void Awake(){ 
		anim = GetComponent<Animator>();
		this.resetButton = reset.GetComponent<Button>();
		this.questionText = question.GetComponent<Text>();
		this.answerText = answer.GetComponent<Text>();

		this.onResetListener = new OnResetClickedEvent();
		this.resetButton.onClick.RemoveAllListeners();
		this.resetButton.onClick.AddListener(ResetClick);
	}
	
	/// <summary>
	/// The trigger names must match parameters in the Animator controller.
	/// </summary>
	public void StartAnimation(){
		anim.SetTrigger("start");
	}
	public void StartTutAnimation(){
		anim.SetTrigger("startTut");
	}
	public void EndAnimation(){
		anim.SetTrigger("end");
	}
	
	public void ResetClick () {
		if(this.onResetListener != null){
			// Reads the first touch, or the mouse position when no touch is active.
			Vector3 pos = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
			this.onResetListener.Invoke(pos);
		}
	}
	public void SetAnswerText(string _text){ 
		this.answerText.text = _text;
	}
	public void SetQuestionText(string _text){
		this.questionText.text = _text;		
	}
	private void OnDestroy(){
		if(this.onResetListener != null){
			this.onResetListener.RemoveAllListeners();
		}
	}

}
}
