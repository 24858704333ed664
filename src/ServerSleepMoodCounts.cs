/// <summary>
/// Response counts for sleep and mood questionnaire answers, kept as two arrays.
/// </summary>
public  class ServerSleepMoodCounts
{
	public ServerQuestionaireAnswaerCounts[] sleepCounts;
	public ServerQuestionaireAnswaerCounts[] moodCounts;
}
