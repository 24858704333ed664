/*
 * Loads the leaderboard and opens its page. Online, the top layer is blocked, the member's
 * leaderboard is fetched and stored, then photos are requested, the page is shown and the block is
 * lifted. Offline, photos are requested without a fetch and the page is shown. ShowLeaderBoard
 * picks the current member's row and builds the page only when its mediator check finds none.
 */
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class LeaderBoardPageCommand : SimpleCommand {
	public LeaderBoardPageCommand() {
		
	}

	public override void Execute(INotification noti){
		DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
		if (Server.instance.isNetworking) {
			SendNotification (NotiConst.E_PopUpActiveTopBlock);
			Server.instance.GetMemberLeaderBoard (dataProxy.GetMember ().m_id, (string s) => {
				// An empty or unparsable reply leaves the stored leaderboard as it is; the photos
				// are still requested and the page still opens.
				if (!string.IsNullOrEmpty (s)) {
					ServerLeaderboard serverLeaderboard = PelraVio.JsonHandler.Deserialize<ServerLeaderboard> (s);
					if (serverLeaderboard != null) {
						dataProxy.UpdateLeaderBoard (serverLeaderboard, dataProxy.GetMemberCard ());
					}
				}
				dataProxy.RequestLeaderBoardPhoto (delegate (DownloadImageGroupVO imageGroup) {
					this.ShowLeaderBoard (imageGroup);
					SendNotification (NotiConst.E_PopUpDisactiveTopBlock);
				});
			});
		} else {
			dataProxy.RequestLeaderBoardPhoto (


				delegate (DownloadImageGroupVO imageGroup) {
				this.ShowLeaderBoard (imageGroup);
			});
		}
	}

	private void ShowLeaderBoard(DownloadImageGroupVO downloadImageGroupVO){
		DataProxy dataProxy = Facade.RetrieveProxy (DataProxy.NAME) as DataProxy;
		if (!Facade.HasMediator ("LeaderBroadMediator")) {
			LeaderBoardMediator leaderBoardMediator = new LeaderBoardMediator ();
			Facade.RegisterMediator (leaderBoardMediator);
			leaderBoardMediator.CreateView (UIRoot.ScreenDeafult);
			// The member's own MVI is refreshed into the leaderboard data before that data is
			// read.
			dataProxy.RefreshSelfMVIToLeaderBoard ();
			List<UserBase> userBases = dataProxy.GetLeaderBoardData ();

			UserBase userBase = null;
			UserBase temp_userBase = dataProxy.GetMember ();
			// The member's row is taken from the list by m_id. If it is absent, the member object
			// is used instead, with its mvi BPI replaced by the last MVI BPI.
			if (userBases != null) {
				for (int i = 0; i < userBases.Count; i++) {
					if (userBases[i].m_id == temp_userBase.m_id) {
						userBase = userBases[i];
						break;
					}
				}
				if (userBase == null) {
					userBase = temp_userBase;
					ScopeBPI scopeBPI = userBase.GetScopeBPI ("mvi");
					if (scopeBPI != null) {
						scopeBPI.bpi = dataProxy.GetLastMVIBPI ();
					}
				}
			} else {
				// With no list at all, a minimal row is built with only an mvi entry holding the
				// last BPI and rank -1.
				userBase = new UserBase ();
				userBase.m_id = temp_userBase.m_id;
				userBase.name_display = temp_userBase.name_display;
				userBase.scope_bpi = new List<ScopeBPI>();
				userBase.scope_bpi.Add(new ScopeBPI(){
					name = "mvi",
					bpi = dataProxy.GetLastMVIBPI(),
					rank = -1
				});
			}
			leaderBoardMediator.Init (userBases, userBase);
			// Icons are set only when a photo group came back.
			if (downloadImageGroupVO != null) {
				leaderBoardMediator.SetIcons (downloadImageGroupVO);
			}
		}
	}
}
