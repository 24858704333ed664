/*
 * Runs a questionnaire with one QuestionGroup per LocalQuestionInfo. Init creates the groups,
 * enables only the first, shows the confirm button as off and starts the opening animations after
 * a wait. Answering a group for the first time stores a Question in ans at that group's index and
 * enables the next group. Answering the last group turns the button's colours on. Confirm passes
 * ans to the callback only when every entry is filled. Close blocks input, triggers the "off"
 * animation and calls back after a wait.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class QuestionaireView : BaseView {
	public CanvasGroup rootCanvasGroup;
	public GameObject questionGroupPrefab;
	public Transform questionGroupParent;
	public Animator animator;
	public Button btnConfirm;
	public Image imgConfirmButtonBack;

	private QuestionGroup[] questionGroups;
	private Action<Question[]> onClickConfirmButton;

	private Question[] ans;//作答紀錄

	protected override void Awake() {
		btnConfirm.onClick.AddListener(OnClickConfirmButton);
	}

	/// <summary>
	/// 初始化
	/// </summary>
	/// <param name="localQuestionInfos"></param>
	/// <param name="onClickConfirmButton"></param>
	public void Init(LocalQuestionInfo[] localQuestionInfos, Action<Question[]> onClickConfirmButton) {
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "QuestionaireView::Init");

		this.onClickConfirmButton = onClickConfirmButton;

		questionGroups = new QuestionGroup[localQuestionInfos.Length];
		GameObject temp;
		for (int i = 0; i < questionGroups.Length; i++) {
			temp = Instantiate(questionGroupPrefab);
			temp.transform.SetParent(questionGroupParent, false);
			questionGroups[i] = temp.GetComponent<QuestionGroup>();
			questionGroups[i].Init(localQuestionInfos[i], OnClickAns);
		}

		// ans matches questionGroups index for index, and a null entry marks an unanswered
		// question.
		ans = new Question[localQuestionInfos.Length];

		DisableConfirmButton();

		animator.SetTrigger("on");

		// With no infos, no group is enabled and ans is empty, so a confirm click passes the empty
		// array to the callback.
		if (questionGroups.Length > 0) {
			questionGroups[0].Enable();
			if (questionGroups.Length > 1) {
				for (int i = 1; i < questionGroups.Length; i++) {
					questionGroups[i].Disable();
				}
			}
		}
		Wait(WaitConst.Wait0500, () => {
			StartCoroutine(_PlayAnimation());
		});
	}

	/// <summary>
	/// 點擊選項
	/// </summary>
	/// <param name="questionGroup"></param>
	/// <param name="ansIndex"></param>
	private void OnClickAns(QuestionGroup questionGroup, int ansIndex) {
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "QuestionaireView::OnClickAns");
		PlayOtherButtonSound();

		// The clicked group is found by reference to get its index. A Question is created only on
		// the first answer, so a later answer just overwrites choices. For example, with three
		// groups, answering group 0 enables group 1, and answering it again only updates
		// ans[0].choices.
		for (int i = 0; i < questionGroups.Length; i++) {
			if (questionGroups[i] == questionGroup) {
				if (ans[i] == null) {
					ans[i] = new Question();
					ans[i].question = questionGroups[i].localQuestionInfo.question;
					if (i + 1 < questionGroups.Length) {
						OpenQuestion(i + 1);
					}
				}
				ans[i].choices = ansIndex;
				// This only changes the button's colours; confirm clicks are still checked for
				// unanswered entries.
				if (i == questionGroups.Length - 1) {
					EnableConfirmButton();
				}
				break;
			}
		}
	}

	private void OpenQuestion(int questionGroupIndex) {
		questionGroups[questionGroupIndex].Enable();
	}

	/// <summary>
	/// 使確認按鈕停用
	/// </summary>
	private void DisableConfirmButton() {
		btnConfirm.image.color = PublicColor.QuestionConfirmButtonOff;
		imgConfirmButtonBack.color = PublicColor.QuestionConfirmButtonBackOff;
	}

	/// <summary>
	/// 使確認按鈕啟用
	/// </summary>
	private void EnableConfirmButton() {
		btnConfirm.image.color = PublicColor.QuestionConfirmButtonOn;
		imgConfirmButtonBack.color = PublicColor.QuestionConfirmButtonBackOn;
	}

	private void OnClickConfirmButton() {
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "QuestionaireView::OnClickConfirmButton");

		// Any null entry ends the method without sound or callback, so the button does nothing
		// while it is shown as off.
		for(int i = 0; i < ans.Length; i++) {
			if(ans[i] == null) {
				return;
			}
		}

		PlayNormalButtonSound();

		if(onClickConfirmButton != null) {
			onClickConfirmButton(ans);
		}
	}

	/// <summary>
	/// 播放動畫
	/// </summary>
	/// <returns></returns>
	private IEnumerator _PlayAnimation() {
		// Waits between groups so that each animation starts after the one before it.
		for (int i = 0; i < questionGroups.Length; i++) {
			questionGroups[i].PlayAnimation();
			yield return WaitConst.Wait0200;
		}
	}

	/// <summary>
	/// 關閉題組 播放關閉動畫
	/// </summary>
	public void Close(Action onClosed = null) {
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "QuestionaireView::Close");

		// Input is blocked at once so that no answer or confirm is handled during the closing
		// animation.
		rootCanvasGroup.interactable = false;
		animator.SetTrigger("off");
		Wait(WaitConst.Wait0500, () => {
			if (onClosed != null) {
				onClosed();
			}
		});
	}

	/// <summary>
	/// 播放普通按鈕音效
	/// </summary>
	private void PlayNormalButtonSound() {
		SoundManager.instance.PlayNormalButtonClick();
	}

	/// <summary>
	/// 播放其他按鈕音效
	/// </summary>
	private void PlayOtherButtonSound() {
		SoundManager.instance.PlayOtherButtonClick();
	}
}
