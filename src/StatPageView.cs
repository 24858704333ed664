/*
 * Fills the statistics page from a StatPageDataGroupVO. Init wires the scroll conflict manager and
 * four child views, sharing the lock callback and the filter click sound. SetOverall builds radar
 * data for seven scopes: latest scores, age-range averages and past values for five day windows.
 * SetConclustion derives a brain age, a level and the highest and lowest scopes. SetProgress and
 * SetCompare pass the data straight to their child views. Scores are divided by 8000 throughout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class StatPageView : BaseView
{
    public CanvasGroup rootCanvasGroup;
    public ScrollRect scrollRect;
    public ScrollConflictManager scrollConflictManager;
	public StatOverallView statOverallView;
	public StatConclusionView statConclusionView;
	public StatProgressView statProgressView;
	public StatCompareView statCompareView;
	public Button btnLink;
	private Action onClickLock;

	protected override void Awake()
	{
		base.Awake();
		btnLink.onClick.AddListener(OnClickLink);
	}

	public void Init(ScrollStepManager scrollStepManager,Action onClickLock)
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "StatPageView::Init");

		scrollConflictManager.Init(scrollStepManager);
		statOverallView.Init();
		this.onClickLock = onClickLock;
		// Children get the private OnClickLock wrapper, not the raw Action, so a null onClickLock
		// is tolerated.
		statConclusionView.Init(OnClickLock);
		statProgressView.Init(OnClickLock, OnFilterPress);
		statCompareView.Init(OnClickLock, OnFilterPress);
	}

	public void SetOverall(StatPageDataGroupVO statPageDataGroupVO,DateTime today)
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "StatPageView::SetOverall");

		// 整體雷達圖
		List<float> overallMviScores = new List<float>();
		List<float> overallAvgScores = new List<float>();
		List<string> overallMviValues = new List<string>();
		List<string> overallMviGrades = new List<string>();

		// Walks ScopeKey values 0 to 6 by casting the index. A scope with no record gets score 0,
		// text "0" and the lowest grade, so every list has seven entries. For example, a latest
		// BPI of 4000.7 gives score 0.50009, text "4000" (floored) and the 3200-tier grade.
		for (int i = 0; i < 7; ++i)
		{
			var record = statPageDataGroupVO.GetscopeBPIsRecordByName(((PublicEnum.ScopeKey)i).ToString());
			if (record != null)
			{
				float value = record.GetLastBPI(0);

				overallMviScores.Add(record.GetLastBPI(0) / 8000f);
				overallMviValues.Add(Mathf.FloorToInt(value).ToString());
				overallMviGrades.Add(MviGrade(value));
			}
			else
			{
				overallMviScores.Add(0f);
				overallMviValues.Add("0");
				overallMviGrades.Add(MviGrade(0f));
			}
		}

		// Averages fall back to seven zeros when the age-range data or its scope_bpi is missing.
		if (statPageDataGroupVO.globalAvgScopeBpiInAgeRange == null || statPageDataGroupVO.globalAvgScopeBpiInAgeRange.scope_bpi == null)
		{
			for (int i = 0; i < 7; ++i)
			{
				overallAvgScores.Add(0);
			}
		}
		else
		{
			for (int i = 0; i < 7; ++i)
			{
				ScopeBPI scope = statPageDataGroupVO.globalAvgScopeBpiInAgeRange.GetScopeBPIByName(((PublicEnum.ScopeKey)i).ToString());
				if (scope != null)
				{
					overallAvgScores.Add(scope.bpi / 8000f);
				}
				else
				{
					overallAvgScores.Add(0f);
				}
			}
		}


		// Day windows for past points; rows of overallPreTrainingScores follow this order and
		// columns follow ScopeKey.
		int[] yearList = new int[] { 7, 30, 90, 180, 365};
		
		float[,] overallPreTrainingScores = new float[yearList.Length, 7];
		for (int j = 0; j < 7; ++j)
		{
			var record = statPageDataGroupVO.GetscopeBPIsRecordByName(((PublicEnum.ScopeKey)j).ToString());
			// A scope with no record keeps its column at the array default of 0.
			if (record != null)
			{
				var nearDaylyRecords = record.GetNearLastBPIRecords(yearList,today);
				if (nearDaylyRecords != null)
				{
					for (int k = 0; k < nearDaylyRecords.Length; k++)
					{
						if (nearDaylyRecords[k] != null)
						{
							// Row k takes the record GetNearLastBPIRecords returns for window k;
							// null entries become 0.
							overallPreTrainingScores[k, j] = nearDaylyRecords[k].bpi / 8000f;
						}
						else
						{
							overallPreTrainingScores[k, j] = 0;
						}
					}

				}
				else
				{
					for (int k = 0; k < yearList.Length; k++)
					{
						overallPreTrainingScores[k, j] = 0;
					}

				}
			}
		}

		statOverallView.SetInformation(overallMviScores.ToArray(), overallAvgScores.ToArray(), overallMviValues.ToArray(), overallMviGrades.ToArray());
        statOverallView.ScaleAnimation();
        statOverallView.SetPointsOfPreviousTraining(overallPreTrainingScores);
    }

	/// <summary>
	/// Maps a raw score to one of four grade labels using thresholds 7200, 5600 and 3200. For
	/// example, 6000 gets the 5600 tier and 0 gets the lowest.
	/// </summary>
	private string MviGrade(float value)
	{
		if (value >= 7200)
		{
			return "大師";
		}
		else if (value >= 5600)
		{
			return "高級";
		}
		else if (value >= 3200)
		{
			return "中級";
		}
		else
		{
			return "初級";
		}
	}

	public void SetConclustion(StatPageDataGroupVO statPageDataGroupVO)
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "StatPageView::SetConclustion");

		float avgSpeedET = 0;
		var speedET = statPageDataGroupVO.GetscopeBPIsRecordByName("mvi");
		if (speedET != null)
		{
			avgSpeedET = speedET.GetLastBPI(0);
		}

        // score is the latest "mvi" value relative to highPoint, clamped to [0, 1]; brainPortion
        // uses the fixed 8000 scale instead. For example, 4000 with highPoint 5000 gives score 0.8
        // and brainPortion 0.5.
        float score = avgSpeedET / statPageDataGroupVO.highPoint;
        float brainPortion = avgSpeedET / 8000f;
        score = Mathf.Clamp(score, 0f, 1f);

        // For age over 20, brain age moves toward 20 by brainPortion of the gap: age 40 with
        // brainPortion 0.5 gives 40 − 20 × 0.5 = 30. Age 20 or less leaves −1, shown as "--".
        float age = -1;
        if (statPageDataGroupVO.age > 20)
        {
            age = statPageDataGroupVO.age - ((statPageDataGroupVO.age - 20) * brainPortion);
        }

        if (age >= 0)
        {
            statConclusionView.SetAge(age);
        }
        else
        {
            statConclusionView.SetAge("--");
        }


        string brainLevel = string.Empty;
        // Quarters of score choose the level label; 0.8 lands in the top band and 0.3 in the
        // second.
        if (score < 0.25f) { brainLevel = "關注"; }
        else if (score >= 0.25f && score < 0.5f) { brainLevel = "一般"; }
        else if (score >= 0.5f && score < 0.75f) { brainLevel = "良好"; }
        else if (score >= 0.75f) { brainLevel = "優秀"; }
        statConclusionView.SetBrainLevel(score, brainLevel);


        List<float> lastTrainAeverages = new List<float>();
		List<string> lastTrainGrades = new List<string>();
		List<string> scopesToBeTrained = new List<string>();
		List<string> scopesNoData = new List<string>();
        string highestScope = "--";
        string lowestScope = "--";
        float high = 0;
        float low = 8000;
        float value = 0;
        ScopeBPIsRecord record = null;
        float lastTrainAverage = 0;
        // Starts at 1, so ScopeKey 0 is left out here, and PublicString.ScopeName is indexed with
        // i − 1.
        for (int i = 1; i < 7; ++i)
		{
			string scopeName = ((PublicEnum.ScopeKey)i).ToString();
			record = statPageDataGroupVO.GetscopeBPIsRecordByName(scopeName);
            if (record != null)
			{
                lastTrainAverage = record.GetLastBPI(0);

                // Only positive averages can become the highest scope or get a grade; zero or
                // missing scopes get "--".
                if (lastTrainAverage > 0)
                {
                    value = lastTrainAverage;
                    if (value > high)
                    {
                        high = value;
                        highestScope = PublicString.ScopeName[i - 1];
                    }
                    lastTrainAeverages.Add(lastTrainAverage);
                    lastTrainGrades.Add(MviGrade(lastTrainAverage));
                    scopesToBeTrained.Add(scopeName);
                }
                else
                {
                    lastTrainAeverages.Add(0);
                    lastTrainGrades.Add("--");
                    scopesNoData.Add(scopeName);
                }

                // low starts at 8000, and lowestScope names the scope that last lowered it.
                if (value < low)
                { 
                    low = value;
                    lowestScope = PublicString.ScopeName[i - 1];
                }
            }
            else
            {
                lastTrainAeverages.Add(0);
                lastTrainGrades.Add("--");
                scopesNoData.Add(scopeName);
            }
		}

		statConclusionView.SetScopes(highestScope, lowestScope, lastTrainGrades.ToArray());
		// Both animation coroutines run on this view, started after SetScopes supplies their data.
		StartCoroutine(statConclusionView.PointerAnimation());
        StartCoroutine(statConclusionView.AgeAnimation());
	}

	public void SetProgress(StatPageDataGroupVO statPageDataGroupVO, DateTime today)
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "StatPageView::SetProgress");

		statProgressView.SetProgress(statPageDataGroupVO,today);
	}
	public void SetCompare(StatPageDataGroupVO statPageDataGroupVO)
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "StatPageView::SetCompare");

		statCompareView.SetCompare(statPageDataGroupVO);
	}

	private void OnClickLock()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "StatPageView::OnClickLock");

		if (onClickLock != null)
		{
			onClickLock();
		}
	}

	private void OnFilterPress()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "StatPageView::OnFilterPress");

		PlayNormalButtonSound();
	}

	private void PlayNormalButtonSound()
	{
		SoundManager.instance.PlayNormalButtonClick();
	}

	public void LockPage()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "StatPageView::LockPage");

		statCompareView.LockPage();
		statProgressView.LockPage();
		statCompareView.LockPage();
	}
	public void ActivePage()
    {
        // Scrolls back to the top, since 1 is the top for verticalNormalizedPosition.
        scrollRect.verticalNormalizedPosition = 1f;
    }

    private void OnClickLink()
    {
        Application.OpenURL("http://www.syrevia.com");
    }
}
