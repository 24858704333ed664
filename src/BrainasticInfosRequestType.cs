/// <summary>
/// Item names of the brainastic infos request (sets B and B+); each name is a field of
/// ServerAllInfos.
/// </summary>
public enum BrainasticInfosRequestType
{
    memberEditLoginInfoRequest,
    trainingSuggestionFinishesInLifeTime,
    notiSetting,
    bpisInDateRange,
    trainingsCounts,
    favoriteGames,
    tutorialProgress,
    topScoresOfGames,
    leaderboard,
    globalAvgScopeBpiInAgeRange,
    todayQuestionnaire,
    lastTrainingsOfGames,
    memberBPIRanks,
    playerLevels,
    sleepMoodCounts,
    trainingTargets,
    member
}
