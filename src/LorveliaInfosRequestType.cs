/// <summary>
/// Item names of the server's infos request; each name is a field of ServerAllInfos.
/// </summary>
public enum LorveliaInfosRequestType
{
    photo,
    memberEditLoginInfoRequest,
    trainingSuggestionFinishesInLifeTime,
    notiSetting,
    bpisInDateRange,
    trainingsCounts,
    favoriteGames,
    tutorialProgress,
    topScoresOfGames,
    globalAvgScopeBpiInAgeRange,
    todayQuestionnaire,
    lastTrainingsOfGames,
    memberBPIRanks,
    playerLevels,
    sleepMoodCounts,
    trainingTargets,
    member,
    gameLevels
}
