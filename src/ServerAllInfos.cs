/*
 * Aggregate of many server data sets in one object, from photo and verification requests to BPI
 * ranges, leaderboards, levels, targets, purchases and the member. Each field is independent and
 * stays null when the input lacks it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ServerAllInfos
{
	public string photo;
	public VerifyingLogin[] memberEditLoginInfoRequest;
	public TrainingSuggestionFinishesInLifeTime[] trainingSuggestionFinishesInLifeTime;
	public NotificationSetting notiSetting;

	/// <summary>
	/// Keys are DateTime values, each mapping to per-scope BPI entries. A lookup must match the
	/// exact key, including the time of day.
	/// </summary>
	public Dictionary<DateTime,List<ServerBPIsInDateRange>> bpisInDateRange;

	public ServerTrainingsCount[] trainingsCounts;

	public Dictionary<string,bool> favoriteGames;

	public Dictionary<string,int[]> tutorialProgress;

	public TrainingGameRecord[] topScoresOfGames;
	public ServerLeaderboard leaderboard;
	public ServerScopeBpi[] globalAvgScopeBpiInAgeRange;
	public ServerQuestionaire[] todayQuestionnaire;
	public TrainingGameRecord[] lastTrainingsOfGames;
	public ServerMemberBPIRanks memberBPIRanks;
	public ServerPlayerLevel[] playerLevels;
	public ServerSleepMoodCounts sleepMoodCounts;
	public TrainingTarget[] trainingTargets;
	public PurchaseRecord purchase_records;
	public Member member;
	public GameLevel[] gameLevels;
}
