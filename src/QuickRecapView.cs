/*
 * Runs the quick-recap page, a paged ScrollSnapRect of recap prefabs with one caption per page.
 * Init creates the events and initialises the scroll rect. SetupQuickRecap takes prefabs and
 * captions from the pause data, binds both buttons, routes drags to onDrag and page changes to the
 * caption, then builds the pages. Three methods fire Animator triggers, and two end methods raise
 * the matching events.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class QuickRecapView : MonoBehaviour
{
	//Inspector Variable
	[SerializeField] GameObject viewRoot;
	[SerializeField] Button backToMenuBtn;
	[SerializeField] Button gameContinueBtn;
	[SerializeField] Text titleTxt;
	[SerializeField] Text contentTxt;

	public ScrollSnapRect scrollSnapRect;

	/// <summary>
	/// One-element placeholders from Init; SetupQuickRecap swaps in the pause data's arrays.
	/// </summary>
	GameObject[] quickRecapPrefabs;
	string[] quickRecapString;

	//delegates
	public GameCommonUI.OnBasicDragEvent onDrag;
	public GameCommonUI.OnBasicAnimEndEvent onPageInEnd;
	public GameCommonUI.OnBasicAnimEndEvent onPageOutToMenuAnimEnd;

	Animator anim;

	void Start()
	{
		//Get Animator from gameObject
		if (base.gameObject.GetComponent<Animator>() != null)
		{
			anim = base.gameObject.GetComponent<Animator>();
		}
		else
		{
			Debug.LogError("Animator not found!");
		}
	}

	/// <summary>
	/// 初始化
	/// </summary>
	public void Init()
	{
		//Instantiate Variables
		quickRecapPrefabs = new GameObject[1];
		quickRecapString = new string[1];

		//Instantiate Callback
		onDrag = new GameCommonUI.OnBasicDragEvent();
		onPageInEnd = new GameCommonUI.OnBasicAnimEndEvent();
		onPageOutToMenuAnimEnd = new GameCommonUI.OnBasicAnimEndEvent();

		scrollSnapRect.Init();
	}

	/// <summary>
	/// 設置快速重温画面
	/// </summary>
	/// <param name="title"></param>
	/// <param name="data"></param>
	public void SetupQuickRecap(string title, PauseMenuDataClass data)
	{
		titleTxt.text = title;
		// These hold the data's own arrays, not copies, so later edits to them show here.
		quickRecapPrefabs = data.quickRecapPrefab;
		quickRecapString = data.quickRecapString;
		SetupButtonEvents(data.recapToMenuAction, data.recapToGameAction);
		// Listeners are cleared before each add so that repeated setups do not register the
		// handlers twice.
		scrollSnapRect.on_drag.RemoveAllListeners();
		scrollSnapRect.on_drag.AddListener(OnDragCallBack);
		scrollSnapRect.on_update_string.RemoveAllListeners();
		scrollSnapRect.on_update_string.AddListener(OnUpdateRecapString);
		scrollSnapRect.SetupScrollSnapRect(quickRecapPrefabs);
	}

	/// <summary>
	/// 設置按鈕事件
	/// </summary>
	/// <param name="backAction"></param>
	/// <param name="gameContinueAction"></param>
	public void SetupButtonEvents(UnityAction backAction,UnityAction gameContinueAction)
	{
		backToMenuBtn.onClick.RemoveAllListeners();
		backToMenuBtn.onClick.AddListener(backAction);

		gameContinueBtn.onClick.RemoveAllListeners();
		gameContinueBtn.onClick.AddListener(gameContinueAction);
	}

	void OnDragCallBack(PointerEventData data)
	{
		if (onDrag != null)
		{
			onDrag.Invoke(data);
		}
	}

	void OnUpdateRecapString(int pageIndex)
	{
		// The caption for page n is quickRecapString[n], so there must be at least as many strings
		// as pages; page 2 shows the third string.
		contentTxt.text = quickRecapString[pageIndex];
	}

	/// <summary>
	/// 調用Recap的按鈕
	/// </summary>
	public void PageIn()
	{
		anim.SetTrigger("recap_in");
	}

	/// <summary>
	/// QuickRecap之後回到菜單畫面
	/// </summary>
	public void PageOutToMenu()
	{
		anim.SetTrigger("recap_out");
	}

	/// <summary>
	/// QuickRecap之後回到遊戲畫面
	/// </summary>
	public void PageOutToGame()
	{
		// Unlike PageOutToMenu, this exit has no end event in this class.
		anim.SetTrigger("recap_end");
	}

	//防止在Animation未播完時上級結束引致出現KeyNotFound的錯誤，需要在該View結束後才調用
	void RecapViewPageInEnd()
	{
		// The null check covers a call made before Init has created the event.
		if (onPageInEnd != null)
		{
			onPageInEnd.Invoke();
		}
	}

	void RecapViewPageOutToMenuEnd()
	{
		if (onPageOutToMenuAnimEnd != null)
		{
			onPageOutToMenuAnimEnd.Invoke();
		}
	}
}
