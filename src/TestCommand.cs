/*
 * Maps a boxed int body to a completion notification: 1, 2 and 3 send the main-page transitions
 * for a finished game, a next training and a completed training; 0 and any other value do nothing.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class TestCommand : SimpleCommand
{
	public TestCommand()
	{

	}

	public override void Execute(INotification noti)
	{
		DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
		int testNum = (int)noti.Body;
		if(testNum == 0){

		}else if(testNum == 1){
			SendNotification("E_CompleteGameToMainPage");
		}else if(testNum == 2){
			SendNotification("E_CompleteGameAndNextTrainingToMainPage");
		}else if(testNum == 3){
			SendNotification("E_CompleteGameAndCompleteTrainingToMainPage");
		}
	}
}
