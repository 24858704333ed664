/*
 * Fills whichever main page is being shown with data from DataProxy. ActivePage gets the menu-bar
 * page layout from UICreateData based on IsOTMember, then clamps the target page index into range.
 * When the user leaves the game page, it forces unsent game data to upload, then hands the target
 * page's mediator the data that page needs. On the record and stat pages, IsInPremiumExpiry
 * decides whether the detailed sections are filled or the page is locked. The training page is set
 * up only on its first activation, and the animation path there is picked by
 * enterTrainingPageMode.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using static PublicEnum;
using System;
using System.Collections.Generic;
using System.Linq;

public class PageActiveCommand : SimpleCommand
{
    public override void Execute(INotification noti)
    {
        if (noti.Name == "E_PageActive")
        {
            // The as cast yields null for a missing or different body type; that null is handled
            // below as a refresh of the current page.
            DragPageInfo dragPageInfo = noti.Body as DragPageInfo;
            ActivePage(dragPageInfo);
        }
        else if (noti.Name == "UpdateAcountPageData")
        {
            UpdateAcountPageData();
        }
    }

    void ActivePage(DragPageInfo dragPageInfo)
    {
        DataProxy dataproxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
        bool otMember = dataproxy.IsInPremiumExpiry;
        PageGroupMediator pageGroupMediator = (PageGroupMediator)Facade.RetrieveMediator("PageGroupMediator");
        UICreateData uiCreateData = UICreateData.CreateUICreateData(dataproxy.IsOTMember);
        // The -1 current page marks "not leaving any page", so the leave-game upload below is
        // skipped.
        if (dragPageInfo == null)
        {
            dragPageInfo = new DragPageInfo();
            dragPageInfo.currentPageNum = -1;
            dragPageInfo.nextPageNum = pageGroupMediator.GetCurrentPage();
        }

        // Keeps the target index inside the button array. With 5 menu buttons, a target of 7
        // becomes 4 and a target of -2 becomes 0. currentPageNum is not clamped here.
        if (dragPageInfo.nextPageNum >= uiCreateData.menuBarButtonTypes.Length)
        {
            dragPageInfo.nextPageNum = uiCreateData.menuBarButtonTypes.Length - 1;
        }
        else if (dragPageInfo.nextPageNum < 0)
        {
            dragPageInfo.nextPageNum = 0;
        }

        if (dragPageInfo.currentPageNum >= 0)
        {
            if (uiCreateData.menuBarButtonTypes[dragPageInfo.currentPageNum] == MenuBarButtonType.game)
            {
                // The upload happens only when the user actually leaves the game page;
                // reactivating the same page skips it.
                if (dragPageInfo.nextPageNum != dragPageInfo.currentPageNum)
                {
                    GamePageMediator gamePageMediator = (GamePageMediator)Facade.RetrieveMediator("GamePageMediator");
                    gamePageMediator.ForceUploadNonUploadData();
                }
            }
            
        }            

        if (uiCreateData.menuBarButtonTypes[dragPageInfo.nextPageNum] == MenuBarButtonType.game)
        {
            GamePageMediator gamePageMediator = (GamePageMediator)Facade.RetrieveMediator("GamePageMediator");
            GameInfoGroupVO[] gameInfoGroupVOs = dataproxy.gameData.GetGameInfoGroupVOsSortByProAndBeta();
            gamePageMediator.PageActive(gameInfoGroupVOs, otMember);
        }
        else if (uiCreateData.menuBarButtonTypes[dragPageInfo.nextPageNum] == MenuBarButtonType.record)
        {
            RecordPageMediator recordPageMediator = (RecordPageMediator)Facade.RetrieveMediator("RecordPageMediator");
            // Looks up the suggestion for the span from the start of today to now. A null result
            // leaves the continuous-day count at 0.
            TrainingSuggestionFinishesInLifeTimeVO trainingSuggestion = dataproxy.GetTrainingSuggestion(dataproxy.GetTodayDateTime().Date, dataproxy.GetTodayDateTime());
            int currentContinueCount = 0;
            if (trainingSuggestion != null)
            {
                currentContinueCount = trainingSuggestion.GetConinueTrainingDay(dataproxy.GetTodayDateTime());
            }
            recordPageMediator.SetCalender(trainingSuggestion, dataproxy.GetTodayDateTime());
            // Completed progress is floored for display, so 2.7 becomes 2.
            recordPageMediator.SetTodayTraining(dataproxy.GetTodayDateTime(), currentContinueCount, Mathf.FloorToInt(dataproxy.GetTodayCompletedProgress()));
            if (otMember)
            {
                DateTime todayDate = dataproxy.GetTodayDateTime().Date;
                // The week starts on Sunday, because DayOfWeek counts Sunday as 0. On a Wednesday
                // (3), three days are subtracted to reach the previous Sunday.
                DateTime thisWeekStartDate = todayDate.AddDays(-(int)todayDate.DayOfWeek).Date;
                int sleepTime = dataproxy.GetSleepTime(thisWeekStartDate, todayDate);
                recordPageMediator.SetSleepTime(sleepTime);
                int emotion = dataproxy.GetMood(thisWeekStartDate, todayDate);
                recordPageMediator.SetEmotion(emotion);
                float[] data = dataproxy.GetThisWeekTrainingsTime(dataproxy.GetTodayDateTime().Date);
                recordPageMediator.SetGraph(data, todayDate);
            }
            else
            {
                recordPageMediator.LockPage();
            }
            // Activation runs after the data or the lock is set, whichever path was taken.
            recordPageMediator.ActivePage();
            SendNotification("E_UpdateUserInfo");
        }
        else if (uiCreateData.menuBarButtonTypes[dragPageInfo.nextPageNum] == MenuBarButtonType.preformance)
        {
            StatPageMediator statPageMediator = (StatPageMediator)Facade.RetrieveMediator("StatPageMediator");
            List<ScopeBPIsRecord> scopeBPIsRecordList = dataproxy.GetScopeBPIsRecords();
            ScopeBPIsRecord[] scopeBPIsRecord = null;
            if (scopeBPIsRecordList != null)
            {
                scopeBPIsRecord = scopeBPIsRecordList.ToArray();
            }
            StatPageDataGroupVO data = new StatPageDataGroupVO
            {
                scopeBPIsRecords = scopeBPIsRecord,
                globalAvgScopeBpiInAgeRange = dataproxy.GetGlobalAvgScopeBpi()
            };
            statPageMediator.SetOverall(data, dataproxy.GetTodayDateTime());

            if (otMember)
            {
                // Defaults to 8000 when leaderboard data is null or empty. Otherwise it takes the
                // "mvi" BPI of the first leaderboard entry.
                float highpoint = 8000;
                List<UserBase> userBases = dataproxy.GetLeaderBoardData();
                if (userBases != null && userBases.Count > 0)
                {
                    highpoint = userBases[0].GetScopeBPI("mvi").bpi;
                }
                // The same data object already passed to SetOverall gets these extra fields before
                // the conclusion, progress and compare sections use it.
                data.highPoint = highpoint;
                data.globalRanks = dataproxy.GetScopeRank();
                data.age = dataproxy.GetAge();
                statPageMediator.SetConclustion(data);
                statPageMediator.SetProgress(data, dataproxy.GetTodayDateTime());
                statPageMediator.SetCompare(data);
            }
            else
            {
                statPageMediator.LockPage();
            }
            statPageMediator.ActivePage();
            SendNotification("E_UpdateUserInfo");            
        }
        else if (uiCreateData.menuBarButtonTypes[dragPageInfo.nextPageNum] == MenuBarButtonType.setting)
        {
            AcountMediator acountMediator = (AcountMediator)Facade.RetrieveMediator("AcountMediator");
            // Refreshes the settings data before returning to the account page, so the page shows
            // current values.
            UpdateAcountPageData();
            acountMediator.BackToAcountPage();
        }
        else if (uiCreateData.menuBarButtonTypes[dragPageInfo.nextPageNum] == MenuBarButtonType.training)
        {
            TrainingPageMediator trainingPageMediator = (TrainingPageMediator)Facade.RetrieveMediator("TrainingPageMediator");
            if (!dataproxy.hasEnterTrainingPage)
            {
                // The flag is set at the start, so later activations of the training page skip
                // this whole setup until something clears it.
                dataproxy.hasEnterTrainingPage = true;
                EndGameDataGroup endGameDataGroup = dataproxy.GetEndGameDataGroup();          
                trainingPageMediator.ResetView();
                // Progress buttons are built only when today has questions answered and a training
                // target exists.
                if (dataproxy.GetTodayQuestionCount() > 0 && dataproxy.GetTodayTrainingTarget() != null)
                {
                    TrainingTarget startTrainingTarget = null;
                    TrainingTarget endTrainingTarget = null;
                    // The start target comes from the entered game's splash data when one is
                    // present. Otherwise it falls back to today's target, so each button's start
                    // and end progress are the same.
                    if (dataproxy.GetEnterGameVO() != null && dataproxy.GetEnterGameVO().gameSplashVO.startTrainingTarget != null)
                    {
                        startTrainingTarget = dataproxy.GetEnterGameVO().gameSplashVO.startTrainingTarget;
                    }
                    endTrainingTarget = dataproxy.GetTodayTrainingTarget();

                    if (startTrainingTarget == null)
                    {
                        startTrainingTarget = endTrainingTarget;
                    }

                    if (startTrainingTarget != null)
                    {
                        // There are exactly four buttons, reading progresses[0] to progresses[3]
                        // from both targets, so each target needs at least four progress entries.
                        TrainingProgressButtonVO[] trainingProgressButtonVOs = new TrainingProgressButtonVO[4];
                        for (int i = 0; i < trainingProgressButtonVOs.Length; i++)
                        {
                            trainingProgressButtonVOs[i] = new TrainingProgressButtonVO
                            {
                                startTrainingProgress = startTrainingTarget.progresses[i],
                                endTrainingProgress = endTrainingTarget.progresses[i],
                                localTrainingInfo = dataproxy.gameData.GetLocalTrainingInfo(endTrainingTarget.progresses[i].t_name)
                            };
                        }
                        trainingPageMediator.SetTrainingProgressButtonVOs(trainingProgressButtonVOs);
                    }
                    // need to set uiprogress
                    int progress = startTrainingTarget.GetTodayTrainingProgress();
                    dataproxy.SetUIProgress(progress);
                    trainingPageMediator.SetProgress(endTrainingTarget.GetTodayTrainingProgress(), dataproxy.GetUIProgress());                    
                }

                // After login: with completed progress of 4 or more and exactly 2 questions, the
                // finish animation plays; any other positive question count goes to the welcome
                // click flow; 0 questions shows the welcome page.
                if (dataproxy.enterTrainingPageMode == EnterTrainingPageMode.E_LoginToMainPage)
                {
                    if (endGameDataGroup.todayQuestionCount > 0)
                    {
                        if (endGameDataGroup.todayCompletedProgress >= 4 && endGameDataGroup.todayQuestionCount == 2)
                        {
                            // show finish animation
                            SendNotification("E_ActiveAnimationFrontBlock");
                            SendNotification("E_ShowEndAnimation", endGameDataGroup.GetExpPercentage());
                        }
                        else
                        {
                            SendNotification("E_OnClickWelcome");
                        }
                    }
                    else
                    {
                        SendNotification("E_ShowWelcomePage");
                    }
                }
                else if (endGameDataGroup.enterGameVO == null || endGameDataGroup.enterGameVO.isTraining == false)
                {
                    trainingPageMediator.ShowProgressBar();
                }
                else if (dataproxy.enterTrainingPageMode == EnterTrainingPageMode.E_CompleteGameToMainPage)
                {
                    // Dragging is disabled during the transition, and the callback turns it back
                    // on after the seven-day progress update.
                    SendNotification("E_DisableDragPage");
                    trainingPageMediator.FromCompleteGameToTrainingPage(() =>
                    {
                        SendNotification("E_UpdateSevenDayProgress");
                        SendNotification("E_EnableDragPage");
                    });
                }
                else if (dataproxy.enterTrainingPageMode == EnterTrainingPageMode.E_CompleteGameAndNextTrainingToMainPage)
                {
                    SendNotification("E_DisableDragPage");
                    trainingPageMediator.FromCompleteGameAndNextTrainingToTrainingPage(() =>
                    {
                        SendNotification("E_UpdateSevenDayProgress");
                    }, (int p) =>
                    {
                        dataproxy.SetUIProgress(p);
                    });
                }
                else if (dataproxy.enterTrainingPageMode == EnterTrainingPageMode.E_CompleteGameAndCompleteTrainingToMainPage)
                {
                    // showFinishAnimation
                    SendNotification("E_DisableDragPage");
                    trainingPageMediator.FromCompleteGameAndCompleteTrainingToTrainingPage(()=> 
                    {
                        SendNotification("E_ActiveAnimationFrontBlock");
                        SendNotification("E_ShowEndAnimation", endGameDataGroup.GetExpPercentage());
                        SendNotification("E_UpdateSevenDayProgress");
                    });
                }
                else if (dataproxy.enterTrainingPageMode == EnterTrainingPageMode.E_ExitGameToMainPage)
                {
                    // After exiting a game: no record means a plain return to the page. A training
                    // record with today's progress at 4 or more takes the completed-training path;
                    // below 4 it takes the completed-game path. A non-training record does nothing
                    // here.
                    TrainingGameRecord trainingGameRecord = endGameDataGroup.lastTrainingGameRecord;
                    if (trainingGameRecord == null)
                    {
                        trainingPageMediator.FromGameBackToTrainingPage();
                    }
                    else if (trainingGameRecord.isTraining == true)
                    {
                        if (endGameDataGroup.enterGameVO.gameSplashVO.todayTrainingTarget.GetTodayTrainingProgress() >= 4)
                        {
                            SendNotification("E_DisableDragPage");
                            trainingPageMediator.FromCompleteGameAndCompleteTrainingToTrainingPage(() =>
                            {
                                SendNotification("E_ActiveAnimationFrontBlock");
                                SendNotification("E_ShowEndAnimation", endGameDataGroup.GetExpPercentage());
                                SendNotification("E_UpdateSevenDayProgress");
                            });
                        }
                        else
                        {
                            SendNotification("E_DisableDragPage");
                            trainingPageMediator.FromCompleteGameToTrainingPage(() =>
                            {
                                SendNotification("E_UpdateSevenDayProgress");
                                SendNotification("E_EnableDragPage");
                            });
                        }
                    } 
                }                
            }
        }
    }
    

    /// <summary>
    /// Pushes the settings page data, the notification setting and the game setting from DataProxy
    /// into AcountMediator. It is used both by the UpdateAcountPageData notification and when the
    /// settings page is activated.
    /// </summary>
    private void UpdateAcountPageData()
    {
        DataProxy dataProxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
        SettingPageDataGroup settingPageDataGroup = dataProxy.GetSettingPageDataGroup();
        AcountMediator acoundMediator = (AcountMediator)Facade.RetrieveMediator("AcountMediator");
        acoundMediator.SetData(settingPageDataGroup);
        acoundMediator.SetNotificationSetting(dataProxy.GetNotificationSetting());
        acoundMediator.SetGameSetting(dataProxy.GetGameSetting());
    }
}
