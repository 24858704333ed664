/*
 * Starts a game from the app and handles the game's callbacks back into it. Execute stores the
 * entry data, stops server sending, copies the volume settings, unloads the "main" asset bundle
 * and hands control to GameController with callbacks registered. During play the controller
 * reports records, tutorial progress and continues. On exit or next training the backgrounds move
 * onto the popup layer and the proxy handles the exit. If daily data was updated the app restarts
 * to the main page; otherwise it returns normally. Then the backgrounds fade out and are
 * destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using AssetBundles;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using DG.Tweening;

public class GoGameCommand : SimpleCommand {
	public GoGameCommand() {
		
	}

	public override void Execute(INotification noti){
		EnterGameVO enterGameVO = noti.Body as EnterGameVO;
		DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
		// The entry data is stored first because OnRecordReady and OnContinueGame read it back
		// from the proxy.
		dataProxy.SetEnterGameVO (enterGameVO);

		Server.instance.StopSendToServer ();

		// The training page's mini progress bar is closed only when the splash carries training
		// progress.
		if (enterGameVO.gameSplashVO.trainingProgress != null) {
			TrainingPageMediator trainingPageMediator = Facade.RetrieveMediator (TrainingPageMediator.NAME) as TrainingPageMediator;
			trainingPageMediator.CloseMiniProgressBar ();
		}

		GameController.instance.SetSFXVolume (dataProxy.GetSFXVolume());
		GameController.instance.SetBGMVolume (dataProxy.GetBGMVolume());

		AssetBundleManager.UnloadAssetBundle ("main");

        LoadSceneAsync(enterGameVO);
    }

	private void LoadSceneAsync(EnterGameVO enterGameVO){
		GameController gameController = GameController.instance;
		gameController.SetData (enterGameVO);
		// The callbacks are registered before StartGame so the game can report back from its first
		// frame.
		gameController.RegistEvent (OnRecordReady, OnBackToApp, OnNextTraining, OnTutorialProgressUpdate, OnContinueGame);
		GameController.instance.StartGame (OnStartLoadScene, OnLoadComplete,false);
	}

	private void OnBackToApp(List<GameObject> goBackground){
		OnExitGame (goBackground, (bool isDailyUpdated) => {
			if (isDailyUpdated) {
				DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
				dataProxy.OnRestartApp ();
				SendNotification (NotiConst.E_LoginToMainPage);
			} else {
				SendNotification (NotiConst.E_ExitGameToMainPage);
			}
			this.BackgroundFadeOut (goBackground);
		});
	}

	private void OnStartLoadScene(){
	}

	private void OnLoadComplete(){
		// Once the scene has loaded, E_DestroyAll is sent.
		SendNotification (NotiConst.E_DestroyAll);
	}

	/// <summary>
	/// Progress is read before the proxy's OnRecordReady and read again after it, so start and end
	/// can differ. For example, 0.4 before and 0.6 after gives startProgress 0.4 and endProgress
	/// 0.6. A missing progress beforehand leaves startProgress at 0.
	/// </summary>
	private void OnRecordReady(TrainingGameRecord trainingGameRecord){
		float lastProgress = 0f;
		DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
		if (dataProxy.GetEnterGameVO ().currentTrainingProgress != null) {
			if (dataProxy.GetEnterGameVO ().currentTrainingProgress.progress.HasValue) {
				lastProgress = dataProxy.GetEnterGameVO ().currentTrainingProgress.progress.Value;
			}
		}
		dataProxy.OnRecordReady (trainingGameRecord);

		TrainingGameEndData trainingGameEndData = new TrainingGameEndData ();
		// The training fields are filled only for training records. Other records keep an empty
		// TrainingGameEndData, which still gets the last trainings and the top score below.
		if (trainingGameRecord.isTraining.Value) {
			trainingGameEndData = new TrainingGameEndData ();
			trainingGameEndData.startProgress = lastProgress;
			trainingGameEndData.endProgress = dataProxy.GetEnterGameVO ().currentTrainingProgress.progress.Value;
			trainingGameEndData.todayProgress = dataProxy.GetEnterGameVO ().gameSplashVO.startTrainingTarget.GetTodayTrainingProgress();
		}
		trainingGameEndData.lastTrainings = dataProxy.GetLastTrainingRecord (trainingGameRecord.t_name);
		// The first entry of top_score is used as the highest own score.
		trainingGameEndData.highestSelfScore = dataProxy.GetServerGameInfoByName (trainingGameRecord.t_name).top_score [0];
		GameController.instance.SetAfterGameData (trainingGameEndData);
	}

	/// <summary>
	/// This differs from OnBackToApp only in the notification sent when no daily update happened.
	/// </summary>
	private void OnNextTraining(List<GameObject> goBackground){
		OnExitGame (goBackground, (bool isDailyUpdated) => {
			if (isDailyUpdated) {
				DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
				dataProxy.OnRestartApp ();
				SendNotification (NotiConst.E_LoginToMainPage);
			} else {
				SendNotification (NotiConst.E_CompleteGameAndNextTrainingToMainPage);
			}
			this.BackgroundFadeOut (goBackground);
		});
	}

	private void OnTutorialProgressUpdate(string gameName, List<int> tutorialProgress){
		DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
		dataProxy.UploadTutorialProgress (gameName, tutorialProgress);
	}

	private void OnContinueGame(){
		DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
		GameController.instance.SetData (dataProxy.UpdateEnterGameVO ());
	}

	private void BackgroundFadeOut(List<GameObject> goBackgrounds){
		if (goBackgrounds != null) {
			for (int i = 0; i < goBackgrounds.Count; i++) {
				GameObject goBackground = goBackgrounds [i];
				CanvasGroup canvasGroup = goBackground.GetComponent<CanvasGroup> ();
				if (canvasGroup == null) {
					canvasGroup = goBackground.AddComponent<CanvasGroup> ();
				}
				canvasGroup.alpha = 1;
				// Each background fades from alpha 1 to 0 over one second and is destroyed when
				// the tween completes. A CanvasGroup is added first when it is missing, so the
				// fade has an alpha to act on.
				canvasGroup.DoFade (0f, 1f).OnComplete (()=>{
					UnityEngine.GameObject.Destroy (goBackground);
				});
			}
		}
	}

	private void OnExitGame(List<GameObject> goBackgrounds, Action<bool> onRecordReadyUploaded){
		if (goBackgrounds != null) {
			for (int i = 0; i < goBackgrounds.Count; i++) {
				GameObject goBackground = goBackgrounds [i];
				// With worldPositionStays false, each background keeps its local position and
				// scale under the popup layer.
				goBackground.transform.SetParent (UIRoot.ScreenPopUp, false);
			}
		}
		DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
		dataProxy.OnExitGame (onRecordReadyUploaded);
	}
}
