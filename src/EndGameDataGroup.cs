/*
 * Gathers the values used after a game ends; GetAddLevel and GetExpPercentage read
 * playerLevelResultVO and return 0 when it is null.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class EndGameDataGroup
{
    public PlayerLevelResultVO playerLevelResultVO;
    public SevenDayProgress sevenDayProgress;
    public DateTime todayDateTime;
    public EnterGameVO enterGameVO;
    public List<TrainingProgress> todayTrainingProgress;
    public float todayCompletedProgress;
    //題數
    public int todayQuestionCount;
    public TrainingGameRecord lastTrainingGameRecord;
    public int uiProgress;

    /// <summary>
    /// A missing result gives 0, the same value as a result with no level gained.
    /// </summary>
    public int GetAddLevel()
    {
        if(playerLevelResultVO != null)
        {
            return playerLevelResultVO.addedLevel;
        }
        return 0;
    }

    public float GetExpPercentage()
    {
        if(playerLevelResultVO != null)
        {
            return playerLevelResultVO.precentage;
        }
        return 0;
    }
}
