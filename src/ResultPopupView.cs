/*
 * Drives an end-of-game result popup. Init must run first: it creates the event objects, hides the
 * stars and queues the old stat rows for removal. BasicSetup then fills the view from a
 * ResultMenuDataClass, resets every animated element to its start pose and records the scores and
 * levels. The Show* and Level* coroutines read that stored state and animate elements frame by
 * frame with fixed waits. The chart, best-five and training-bar methods fill their own parts, and
 * the Animator cached in Start plays the page in and out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI.Extensions;
using UnityEngine.EventSystems;

public class ResultPopupView : MonoBehaviour
{
	public Color buttonOnColor;
	public Color buttonOffColor;
	public Color buttoBgOn;
	public Color buttonBgOff;
	public Color buttonTextOn;
	public Color buttonTextOff;

	[SerializeField]private UIGraph _uiGraph;
	[SerializeField]private UIGraph _uiGraphOutline;
	[SerializeField]private UILineRenderer _lineRenderer;
	[SerializeField]private RectTransform _lineRect;
	[SerializeField]private RectTransform[] _lineGraphPoints;
	[SerializeField]public Text[] selfScore;
	[SerializeField]public Text[] worldScore;
	public Text graphMaxPt;
	public Text graphMinPt;
	public Image banner;
	public Image scope;
	public bool canInput;

	public Button topFiveBtn;
	public Button closeTenBtn;
	public Button favouriteSetBtn;
	public Button leaveBtn;
	public MaskableGraphic topFiveImg;
	public MaskableGraphic topFiveBack;
	public MaskableGraphic topFiveText;

	public MaskableGraphic closeTeImg;
	public MaskableGraphic closeTenBack;
	public MaskableGraphic closeTenText;

	public MaskableGraphic topFiveImg2;
	public MaskableGraphic topFiveBack2;
	public MaskableGraphic closeTenImg2;
	public MaskableGraphic closeTenBack2;

	public GameObject topFivePage;
	public GameObject closeTenPage;

	public Button btnRight;
	public Button btnLeft;
	public GameObject btnRightParent;
	public GameObject btnLeftParent;

	Dictionary<ResultMenuBtnTextType, string> ResultMenuBtnText = new Dictionary<ResultMenuBtnTextType, string>
	{ 
		{ ResultMenuBtnTextType.FinishTraining, "完成訓練" },
		{ ResultMenuBtnTextType.NextTraining, "下一個訓練" },
		{ ResultMenuBtnTextType.ContinueTraining, "繼續訓練" }
	};

	public Image favouriteHeart;
	public Image favouritBtn;
	public Image favouriteBg;
	public Text favouriteText;
	public Text currentScoreText;

	public Color favouriteHeartOn;
	public Color favouriteBtnOn;
	public Color favouriteBgOn;
	public Color favouriteTextOn;

	public Color favouriteHeartOff;
	public Color favouriteBtnOff;
	public Color favouriteBgOff;
	public Color favouriteTextOff;

	public string favouriteStringOn ="已收藏";
	public string favouriteStringOff="收藏";


	public Color levelColorBeforeChange;
	public Color levelColorChange;

	public Transform ribbon;
	public Transform levelLabel;
	public Transform scoreTrans;
	public Transform recordsTrans;

	public Text scoreText;
	public Text graphScoreText;
	public Text trainingScore;
	public Text success;
	public Text currLevel;

	public Image fullShine;
	public Image newScoreMedal;

	public CanvasGroup scoreCg;
	public CanvasGroup recordsCg;
	public GameObject shine;

	/// <summary>
	/// Start and end levels from BasicSetup; ShowStat compares them to choose LevelUp, LevelDown or
	/// neither.
	/// </summary>
	int tempCurrentLevel;
	int tempNextLevel;

	/// <summary>
	/// targetScore is parsed in BasicSetup and is the value ShowStat counts up toward; currentScore
	/// is the score it shows once the count ends.
	/// </summary>
	int targetScore;
	int currentScore;

	/// <summary>
	/// Set in BasicSetup; decides whether ShowStat plays the new-high-score medal.
	/// </summary>
	bool isNewHighScore;
	[SerializeField] Animator[] star;
	[SerializeField] Text gameName;
	[SerializeField] GameObject statPrefab;
	[SerializeField] GameObject trainingBarArea;
	[SerializeField] Image scoreSlider;
	[SerializeField] Text remainScore;

	private Animator anim;
	public ScrollSnapRect scrollSnapRect;
	/// <summary>
	/// These events are created in Init, so they stay null until Init runs; each raise is checked
	/// for null.
	/// </summary>
	public GameCommonUI.OnPlayStarAnimEvent onPlayStarAnim;
	public GameCommonUI.OnBasicAnimEndEvent onStartTrainingBar;
	public GameCommonUI.OnBasicAnimEndEvent onCompleteTrainingBar;
	public GameCommonUI.OnBasicDragEvent onDrag;

	/// <summary>
	/// PageIn and PageOut use the Animator cached here, so it must sit on this GameObject; without
	/// one, only an error is logged and anim stays null.
	/// </summary>
	void Start()
	{
		if ( gameObject.GetComponent<Animator>() != null )
		{
			anim = gameObject.GetComponent<Animator>();
		}
		else
		{
			Debug.LogError( "Animator Not Found!" );
		}
	}

    public void Init()
	{
		onPlayStarAnim = new GameCommonUI.OnPlayStarAnimEvent ();
		onDrag = new GameCommonUI.OnBasicDragEvent ();
		onStartTrainingBar = new GameCommonUI.OnBasicAnimEndEvent ();
		onCompleteTrainingBar = new GameCommonUI.OnBasicAnimEndEvent ();
		for ( int i = 0; i < star.Length; i++ )
		{
			star[i].gameObject.SetActive( false );
		}

		// Destroy only takes effect at the end of the frame, so childCount stays the same during
		// this loop and every old stat row is reached. Calling Init before BasicSetup keeps old
		// rows from piling up next to new ones.
		for ( int i = 0; i < recordsCg.transform.childCount; i++ )
		{
			Destroy( recordsCg.transform.GetChild( i ).gameObject );
		}

		scrollSnapRect.Init ();
	}

	public void SetMinniBg( Sprite _img, Color scopeColor )
	{
	}


	/// <summary>
	/// Points are spaced width/9 apart, so ten points reach the right edge: with a 450-wide rect
	/// the offset is 50 and point 9 sits at x = 450. Each y is the rect height times the scale, so
	/// scales are fractions of the chart height. _lineGraphPoints and activePoint need at least
	/// scales.Count entries. The computed positions are also appended to the caller's lineScales
	/// list.
	/// </summary>
	public void SetPoint( List<float> scales, List<Vector2> lineScales, List<bool> activePoint )
	{
		float h1, w1, offSet, maxHeight;
		w1 = h1 = 0;
		w1 = _lineRect.rect.width;
		h1 = _lineRect.rect.height;
		offSet = w1 / 9;

		for ( int i = 0; i < scales.Count; i++ )
		{
			lineScales.Add( new Vector2( i * offSet, h1 * scales[i] ) );
			// Inactive points stay hidden and keep their old position; only active points are
			// moved.
			_lineGraphPoints[i].gameObject.SetActive( activePoint[i] );
			if ( activePoint[i] )
			{
				_lineGraphPoints[i].anchoredPosition = new Vector2( i * offSet, h1 * scales[i] );
			}
		}

		// Each graph is turned off before its fields change and back on afterwards, so it is drawn
		// again with the new fill mode and scales.
		_uiGraph.enabled = false;
		_uiGraph.fill = true;
		_uiGraph.scales = scales.ToArray();
		_uiGraph.enabled = true;
		_uiGraphOutline.enabled = false;
		_uiGraphOutline.fill = false;
		_uiGraphOutline.scales = scales.ToArray();
		_uiGraphOutline.enabled = true;
	}
		
	/// <summary>
	/// Missing entries show "--": with five text slots and three scores, slots 3 and 4 show "--".
	/// Extra scores beyond the slot count are ignored.
	/// </summary>
	public void SetBestFive( List<int> selfFive, List<int> worldFive )
	{
		for ( int i = 0; i < selfScore.Length; i++ )
		{
			if ( i >= selfFive.Count )
			{
				selfScore[i].text = "--";
				continue;
			}
			selfScore[i].text = selfFive[i].ToString();
		}
		for ( int i = 0; i < worldScore.Length; i++ )
		{
			if ( i >= worldFive.Count )
			{
				worldScore[i].text = "--";
				continue;
			}
			worldScore[i].text = worldFive[i].ToString();
		}
	}
	public void ToCloseTen()
	{
	}

	public void SetFavourite( bool value )
	{
	}

	/// <summary>
	/// Everything the coroutines animate is first put back to its start pose: ribbon at zero width,
	/// score group lowered and transparent, medal, shine and records hidden. Because of that, the
	/// popup can be set up again and replayed. int.Parse throws if targetScore or score is not an
	/// integer string.
	/// </summary>
	public void BasicSetup( ResultMenuDataClass data )
	{
		ribbon.transform.localScale = new Vector3( 0, 1, 1 );
		levelLabel.transform.localPosition = Vector3.zero;
		scoreTrans.transform.localPosition = Vector3.up * -50;
		scoreCg.alpha = 0;
		targetScore = int.Parse( data.targetScore );
		currentScore = int.Parse( data.score );
		scoreText.text = "0";
		currLevel.text = "等級 " + data.startLevel;
		currLevel.color = levelColorBeforeChange;
		isNewHighScore = data.isNewHighScore;
		graphScoreText.text = data.score.ToString() ;
		newScoreMedal.color = new Color( newScoreMedal.color.r, newScoreMedal.color.g, newScoreMedal.color.b, 0 );
		fullShine.color = new Color( fullShine.color.r, fullShine.color.g, fullShine.color.b, 0 );
		gameName.text = data.chineseName;
		tempNextLevel = data.endLevel;
		tempCurrentLevel = data.startLevel;
		recordsTrans.localPosition = Vector3.right * (-138);
		recordsCg.alpha = 0;

		for( int i = 0; i < data.infoStatTitle.Length ; i ++ )
		{
			// One row is made per title. Child 0 gets the title plus a colon and child 1 gets the
			// matching content, so infoStatContent needs at least as many entries as
			// infoStatTitle.
			GameObject newObj = Instantiate( statPrefab, recordsCg.transform );
			newObj.transform.GetChild( 0 ).GetComponent<Text>().text = data.infoStatTitle[ i ] + ":";
			newObj.transform.GetChild( 1 ).GetComponent<Text>().text = data.infoStatContent[ i ];
		}

		trainingScore.color = new Color( trainingScore.color.r, trainingScore.color.g, trainingScore.color.b, 1 );
		success.transform.localPosition = new Vector3(265, 20, 0);
		success.color = new Color( success.color.r, success.color.g, success.color.b, 0 );
		success.gameObject.SetActive( false );

		// Only training games show the progress bar. It starts at the saved start progress, and
		// ShowTrainingBar later animates it toward the end progress.
		if ( data.engineType != GameController.GameEngine.training )
		{
			trainingBarArea.SetActive( false );
		}
		else
		{
			trainingBarArea.SetActive( true );
			float start = 0;
			float next = 0;
			float max = 0;

			max = float.Parse( data.targetScore );
			float startProgress = data.startProgress;
			// Progress is a fraction of the target. With targetScore "200" and startProgress 0.25,
			// start = 50, the bar is 50/200 × 565 = 141.25 wide, and the text reads "50 / 200".
			// Clamping keeps the bar inside 0 to 565.
			start = startProgress * max;
			next = data.endProgress * max;

			start = Mathf.Clamp( start, 0, max );
			next = Mathf.Clamp( next, 0, max );
			Debug.Log( "training target bar start = " + start + " - max = " + max );

			scoreSlider.rectTransform.sizeDelta = new Vector2( start / max * 565, scoreSlider.rectTransform.sizeDelta.y );
			remainScore.text = Mathf.RoundToInt( start ) + " / " + Mathf.RoundToInt( max );

			scoreSlider.color = (Color)data.scopeColor;
			// The shine takes the scope colour but with alpha set to 0, so it stays invisible
			// until ShowProgressDone fades it in.
			fullShine.color = (Color)data.scopeColor;
			fullShine.color = new Color( fullShine.color.r, fullShine.color.g, fullShine.color.b, 0 );
		}

		if ( data.btnLeftEnable )
		{
			btnLeftParent.gameObject.SetActive( true );
			// Listeners are cleared before the new action is added, so repeated setups leave one
			// action per button. Only the left button's label can change, and only when
			// btnLeftTextType has a value.
			btnLeft.onClick.RemoveAllListeners();
			btnLeft.onClick.AddListener( data.btnLeftAction );
			if ( data.btnLeftTextType != null )
			{
				btnLeft.GetComponentInChildren<Text>().text = ResultMenuBtnText[ (ResultMenuBtnTextType)data.btnLeftTextType ];
			}
		}
		else
		{
			btnLeftParent.gameObject.SetActive( false );
		}


		if ( data.btnRightEnable )
		{
			btnRightParent.gameObject.SetActive( true );
			btnRight.onClick.RemoveAllListeners();
			btnRight.onClick.AddListener( data.btnRightAction );
		}
		else
		{
			btnRightParent.gameObject.SetActive( false );
		}

		// Clearing first means the callback is registered once however often BasicSetup runs.
		scrollSnapRect.on_drag.RemoveAllListeners();
		scrollSnapRect.on_drag.AddListener( OnDragCallBack );

		scrollSnapRect.SetupScrollSnapRect();
	}

	public void SetupLineChart( List<float> scales, List<Vector2> lineScales, List<bool> activePoints, string highest )
	{
		SetPoint( scales, lineScales, activePoints );
		graphMaxPt.text = highest;
		graphMinPt.text = "0";
	}

	/// <summary>
	/// Passes ScrollSnapRect drags on to onDrag; before Init, onDrag is null and the drag is
	/// dropped.
	/// </summary>
	void OnDragCallBack( PointerEventData data )
	{
		if ( onDrag != null )
			onDrag.Invoke( data );
	}

	/// <summary>
	/// Over ten steps of 0.05s the label shrinks from 1.1 to 1.01 scale while fading in from alpha
	/// 0 to 0.9. It then settles at scale 1 and full alpha, showing the end level.
	/// </summary>
	public IEnumerator LevelUp()
	{
		currLevel.text = "升級！";

		for ( int i = 0; i < 10; i++ )
		{
			currLevel.rectTransform.localScale = ( 1 + 0.1f - i * 0.01f ) * Vector3.one;
			currLevel.color = new Color( levelColorChange.r, levelColorChange.g, levelColorChange.b, i * 0.1f );
			yield return new WaitForSeconds( 0.05f );

		}

		currLevel.rectTransform.localPosition = Vector3.zero;
		currLevel.text = "等級 " + tempNextLevel;
		currLevel.rectTransform.localScale = Vector3.one;
		currLevel.color = new Color( levelColorChange.r, levelColorChange.g, levelColorChange.b, 1 );

		yield return null;
	}

	public IEnumerator LevelDown()
	{
		currLevel.text = "降級！";

		for ( int i = 0; i < 10; i++ )
		{
			// The label drops from 21 units up to 3 over ten steps while fading in, then snaps to
			// the origin with the end level.
			currLevel.rectTransform.localPosition = ( 1 + 20 - i * 2 ) * Vector3.up;
			currLevel.color = new Color( levelColorBeforeChange.r, levelColorBeforeChange.g, levelColorBeforeChange.b, i * 0.1f );
			yield return new WaitForSeconds( 0.05f );
		}

		currLevel.rectTransform.localPosition = Vector3.zero;
		currLevel.text = "等級 " + tempNextLevel;
		currLevel.rectTransform.localScale = Vector3.one;
		currLevel.color = new Color( levelColorChange.r, levelColorChange.g, levelColorChange.b, 1 );

		yield return null;
	}

	public void CanShine( bool can )
	{
		shine.SetActive( can );
	}

	/// <summary>
	/// The shine fades to alpha 0.45 and grows to 1.18 scale over ten steps, then vanishes. The
	/// training score hides, and the success text slides down from y 20 to 4 while fading in,
	/// before settling at y 0 with full alpha.
	/// </summary>
	public IEnumerator ShowProgressDone()
	{
		for ( int i = 0; i < 10; i++ )
		{
			fullShine.color = new Color( fullShine.color.r, fullShine.color.g, fullShine.color.b, i * 0.05f );
			fullShine.rectTransform.localScale = Vector3.one * ( 1 + i * 0.02f );
			yield return new WaitForSeconds( 0.025f );
		}

		fullShine.color = new Color( fullShine.color.r, fullShine.color.g, fullShine.color.b, 0 );
		trainingScore.color = new Color( trainingScore.color.r, trainingScore.color.g, trainingScore.color.b, 0 );

		success.gameObject.SetActive( true );
		for ( int i = 0; i < 5; i++ )
		{
			success.transform.localPosition = new Vector3( 265, 20 - i * 4, 0 );
			success.color = new Color( success.color.r, success.color.g, success.color.b, i * 0.2f );
			yield return new WaitForSeconds( 0.025f );
		}

		success.transform.localPosition = Vector3.right * 265;
		success.color = new Color( success.color.r, success.color.g, success.color.b, 1 );

		yield return null;
	}

    /// <summary>
    /// Stars appear one at a time, 0.3s or 0.4s apart. The raised value counts the stars shown so
    /// far (0, 1, 2), not which star object is shown. Any count other than 1, 2 or 3 shows nothing.
    /// </summary>
    public IEnumerator ShowStar( int starAmountGet )
	{
		switch ( starAmountGet )
		{
			case 1:
				star[ 0 ].gameObject.SetActive( true );
				star[ 0 ].SetTrigger( "left" );
			if ( onPlayStarAnim != null )
			{
				onPlayStarAnim.Invoke( 0 );
			}
            yield return new WaitForSeconds( 0.3f );
				break;
			case 2:
				star[ 0 ].gameObject.SetActive( true );
				star[ 0 ].SetTrigger( "left" );
			if ( onPlayStarAnim != null )
			{
				onPlayStarAnim.Invoke( 0 );
			}
            yield return new WaitForSeconds( 0.3f );
				star[ 1 ].gameObject.SetActive( true );
				star[ 1 ].SetTrigger( "mid" );
			if ( onPlayStarAnim != null )
			{
				onPlayStarAnim.Invoke( 1 );
			}
            yield return new WaitForSeconds( 0.3f );
				break;
			case 3:
				star[ 0 ].gameObject.SetActive( true );
				star[ 0 ].SetTrigger( "left" );
			if ( onPlayStarAnim != null )
			{
				onPlayStarAnim.Invoke( 0 );
			}
            yield return new WaitForSeconds( 0.3f );
				star[ 2 ].gameObject.SetActive( true );
				star[ 2 ].SetTrigger( "right" );
			if ( onPlayStarAnim != null )
			{
				onPlayStarAnim.Invoke( 1 );
			}
            yield return new WaitForSeconds( 0.4f );
				star[ 1 ].gameObject.SetActive( true );
				star[ 1 ].SetTrigger( "mid" );
			if ( onPlayStarAnim != null )
			{
				onPlayStarAnim.Invoke( 2 );
			}
            yield return new WaitForSeconds( 0.3f );
				break;
		}
	}

	/// <summary>
	/// The ribbon widens from 0 to 0.9 in tenths and then snaps to full width. After that, the
	/// level label slides from y 0 down to -54 and then -60, each step 0.025s.
	/// </summary>
	public IEnumerator ShowName()
	{
		for ( int i = 0; i < 10; i++ )
		{
			ribbon.localScale = new Vector3( 0.1f * i, 1, 1 );
			yield return new WaitForSeconds( 0.025f );
		}

		ribbon.localScale = new Vector3( 1, 1, 1 );

		for ( int i = 0; i < 10; i++ )
		{
			levelLabel.localPosition = new Vector3( 1, -60 * i * 0.1f, 1 );
			yield return new WaitForSeconds( 0.025f );
		}

		levelLabel.localPosition = new Vector3( 1, -60, 1 );

		yield return null;
	}

	public IEnumerator ShowStat()
	{
		for ( int i = 0; i < 10; i++ )
		{
			// The count runs toward targetScore, not the final score: with targetScore 500 it
			// shows 0, 50, … 450, and then the actual currentScore.
			scoreText.text = Mathf.FloorToInt( i * targetScore * 0.1f ).ToString();
			scoreCg.alpha = i * 0.1f;
			scoreTrans.localPosition = Vector3.up * ( -50 + ( 20 - i * 2 ) );
			yield return new WaitForSeconds( 0.025f );
		}

		scoreText.text = currentScore.ToString();
		scoreTrans.localPosition = Vector3.up * -50;
		scoreCg.alpha = 1;

		if ( isNewHighScore )
		{
			// The medal shrinks toward full size while fading in, one step every 0.025s.
			for ( int i = 0; i < 10; i++ )
			{
				// Scale runs from 2.0 down to 1.1 while alpha runs from 0 to 0.9, and both are
				// then set to exactly 1.
				newScoreMedal.rectTransform.localScale = Vector3.one * ( 1 + 0.1f * ( 10 - i ) );
				newScoreMedal.color = new Color( newScoreMedal.color.r, newScoreMedal.color.g, newScoreMedal.color.b, i * 0.1f );
				yield return new WaitForSeconds( 0.025f );
			}

			newScoreMedal.rectTransform.localScale = Vector3.one;
			newScoreMedal.color = new Color( newScoreMedal.color.r, newScoreMedal.color.g, newScoreMedal.color.b, 1 );
		}

		if ( tempNextLevel > tempCurrentLevel )
		{
			// Waiting on the nested coroutine keeps ShowStat from finishing until the level
			// animation has ended. Equal levels play neither animation.
			yield return StartCoroutine( LevelUp() );
		}

		if ( tempNextLevel < tempCurrentLevel )
		{
			yield return StartCoroutine( LevelDown() );
		}

		yield return null;
	}

	public IEnumerator ShowDetail()
	{
		for ( int i = 0; i < 10; i++ )
		{
			// The records slide from x 100 to x 10 while fading in, then settle at x 0 with full
			// alpha.
			recordsCg.alpha = i * 0.1f;
			recordsTrans.localPosition = new Vector3( 100 - 10 * i, -138, 0 );
			yield return new WaitForSeconds( 0.025f );
		}

		recordsTrans.localPosition = new Vector3( 0, -138, 0 );
		recordsCg.alpha = 1;
		yield return null;
	}

	public IEnumerator ShowTrainingBar( string nameSpace, float startProgress,float endProgress, int maxTargetScore )
	{
		float start = 0;
		float next = 0;
		float max = 1;
		yield return new WaitForEndOfFrame();
			
		max = maxTargetScore;
		float progress = 0;
		// Same clamped start and end as in BasicSetup. The bar then grows in 50 steps, each adding
		// 2% of the gap, every 0.02s. For example, with max 200, start 0.25 and end 0.8, the gap
		// is 110 and each step adds 2.2, so the bar ends at 160 and 452 wide.
		start = startProgress * max;
		next = endProgress * max;
		start = Mathf.Clamp( start, 0, max );
		next = Mathf.Clamp( next, 0, max );
		yield return new WaitForSeconds( 0.8f );

		float tempSliderValue= ( next - start ) / max * 0.02f;
		float tempScore = ( next - start ) * 0.02f;
			
		if ( onStartTrainingBar != null)
		{
			onStartTrainingBar.Invoke ();
		}

		for ( int i = 1; i <= 50; i++ )
		{
			remainScore.text =  Mathf.RoundToInt( start + i * tempScore ) + " / " + Mathf.RoundToInt( max );
			scoreSlider.rectTransform.sizeDelta = new Vector2( ( start + i * tempScore ) / max * 565, scoreSlider.rectTransform.sizeDelta.y );
			yield return new WaitForSeconds( 0.02f );
		}

		yield return new WaitForSeconds( 0.6f );

		// Completion only fires when the clamped end reaches the target, meaning endProgress is at
		// least 1. ShowProgressDone is started but not awaited, so this coroutine ends before the
		// success animation does.
		if ( next >= max )
		{
			if ( onCompleteTrainingBar != null)
			{
				onCompleteTrainingBar.Invoke ();
			}
			scoreSlider.rectTransform.sizeDelta = new Vector2( 565, scoreSlider.rectTransform.sizeDelta.y );
			StartCoroutine( ShowProgressDone() );
		}
	}

	/// <summary>
	/// Relies on anim from Start; if no Animator was found, this call throws.
	/// </summary>
	public void PageIn()
	{
		anim.SetTrigger( "in" );
	}

	void PageInEnd()
	{
	}

	public void PageOut()
	{
		anim.SetTrigger( "out" );
	}

	void PageOutEnd()
	{
	}
}
