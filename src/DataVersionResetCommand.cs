/*
 * Clears the current member's dataVersions and saves local data, doing nothing when the proxy or
 * any object along that chain is null.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class DataVersionResetCommand : SimpleCommand
{
    public DataVersionResetCommand()
    {
    }

    public override void Execute(INotification noti)
    {
        var dataProxy = Facade.RetrieveProxy ("DataProxy") as DataProxy;
		if (dataProxy != null && dataProxy.gameData!=null&&dataProxy.gameData.localData!=null&&dataProxy.gameData.localData.currentMember!=null)
		{
			dataProxy.gameData.localData.currentMember.dataVersions = null;
			dataProxy.SaveLocalData();
		}			
    }

}
