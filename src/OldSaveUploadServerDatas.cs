/*
 * Untyped container that groups game records, questionnaires, a training target and tutorial
 * progress.
 */
using System.Collections.Generic;

public class OldSaveUploadServerDatas
{
	public List<object> gameRecords;
	public object trainingTarget;
	public List<object> questionnaires;
	public object tutorialProgress;
}
