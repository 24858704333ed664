/*
 * Assembles a report VO from all training progresses, pairing each one with the BPI record and
 * scope type of its scope. It then opens the report screen once and disables page dragging.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class ShowTrainingReportCommand : SimpleCommand
{
	public ShowTrainingReportCommand()
	{

	}

	public override void Execute(INotification noti)
	{
		DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
		TrainingTargetBPIRecordVO trainingTargetBPIRecordVO = new TrainingTargetBPIRecordVO();
		trainingTargetBPIRecordVO.trainingProgresses = dataProxy.GetTrainingProgresses();

		ScopeBPIsRecord[] scopeBPIsRecords = new ScopeBPIsRecord[trainingTargetBPIRecordVO.trainingProgresses.Length];
		PublicEnum.ScopeType[] scopeTypes = new PublicEnum.ScopeType[trainingTargetBPIRecordVO.trainingProgresses.Length];
		for (int i = 0; i < scopeBPIsRecords.Length;i++){
			string scopeName = dataProxy.GetLocalTrainingInfoByGameName(trainingTargetBPIRecordVO.trainingProgresses[i].t_name).scope;
			scopeBPIsRecords[i] = dataProxy.GetScopeBPIsRecordByName(scopeName);
			// The scope name is parsed as a ScopeKeyShort member and cast to ScopeType by
			// underlying value; Enum.Parse throws if the name is not one of its members.
			scopeTypes[i] = (PublicEnum.ScopeType)System.Enum.Parse(typeof(PublicEnum.ScopeKeyShort),scopeName);
		}
		trainingTargetBPIRecordVO.scopeBPIsRecord = scopeBPIsRecords;
		trainingTargetBPIRecordVO.scopeType = scopeTypes;
		// When the report screen already exists, the VO built above is not applied, but
		// E_DisableDragPage is still sent.
		if (!Facade.HasMediator("TrainingReportMediator"))
		{
			TrainingReportMediator mediator = new TrainingReportMediator();
			Facade.RegisterMediator(mediator);
			mediator.CreateView(UIRoot.ScreenDeafult);
			mediator.Init(trainingTargetBPIRecordVO);
		}
		SendNotification("E_DisableDragPage");
	}
}
