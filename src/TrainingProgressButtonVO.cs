/// <summary>
/// Groups start and end training progress with local game info for one training.
/// </summary>
public class TrainingProgressButtonVO
{
	public TrainingProgress startTrainingProgress;
	public TrainingProgress endTrainingProgress;
	public LocalGameInfo localTrainingInfo;
}
