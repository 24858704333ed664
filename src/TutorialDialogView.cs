/*
 * Wraps a tutorial dialog: callers set the continue button's action, the main and step texts, and
 * whether the dialog or only its continue button is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialDialogView : MonoBehaviour 
{
	[SerializeField]private GameObject dialog;
	[SerializeField]private Button continueBtn;
	[SerializeField]private Text tutorialText;
	[SerializeField]private Text progressText;
	[SerializeField]private Animator anim;

	public void DialogSetup( UnityEngine.Events.UnityAction continueAction )
	{
		// Clearing first keeps one action per setup call.
		continueBtn.onClick.RemoveAllListeners();
		continueBtn.onClick.AddListener( continueAction );
	}

	public void SetTutorialText( string mainText, string stepText )
	{
		tutorialText.text = mainText;
		progressText.text = stepText;
	}

	public void SetDialogActive( bool active )
	{
		dialog.SetActive( active );
	}

	public void SetContinueBtnActive( bool active )
	{
		continueBtn.gameObject.SetActive( active );
	}
}
