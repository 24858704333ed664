/*
 * Bundles what a game screen needs on entry: the splash view object, background objects, an icon
 * and the entry timestamps. Most properties read through gameSplashVO into its game info group, so
 * gameSplashVO must be set before any of them is read. The level properties take .Value from the
 * server game level data each time they are read.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnterGameVO
{ 
	public GameSplashVO gameSplashVO;
	public List<GameObject> bg;
	public Sprite icon;
	public bool isTutorial = false;
	
	/// <summary>
	/// Training mode depends only on whether a training progress object is present.
	/// </summary>
	public bool isTraining{
		get{ return gameSplashVO.trainingProgress != null; }
	}
	public string gameName{
		get{ return gameSplashVO.gameInfoGroupVO.localTrainingInfo.name; }
	}
	public bool isLevelSelect{
		get{ return gameSplashVO.gameInfoGroupVO.localTrainingInfo.isLevelSelect;}
	}
	public TrainingProgress currentTrainingProgress { get { return gameSplashVO.trainingProgress; } }
	public LocalGameInfo localGameInfo { get { return gameSplashVO.gameInfoGroupVO.localTrainingInfo; } }
	public int[] tutorialProgress { get { return gameSplashVO.gameInfoGroupVO.serverGameInfo.GetTutorialProgress(); } }
	public int endLevel{get{ return gameSplashVO.gameInfoGroupVO.serverGameInfo.GetGameLevel().end_level.Value;}}
	public int unlockLevel{get{ return gameSplashVO.gameInfoGroupVO.serverGameInfo.GetGameLevel().unlock_level.Value;}}
	public string unlockFactor{get{ return gameSplashVO.gameInfoGroupVO.serverGameInfo.GetGameLevel().unlock_factor;}}
	public System.DateTime enterGameLocalTime;
	/// <summary>
	/// Null until a server time is known; the local entry time has no such unset marker.
	/// </summary>
	public System.DateTime? enterGameServerTime = null;

}
