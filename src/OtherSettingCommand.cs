/*
 * Routes account-page button notifications by name. Upgrade opens the purchase box. Edit password
 * opens the edit view only when both email and mobile are linked, and otherwise shows a prompt.
 * The website and email buttons hand a URL to Application.OpenURL, with the email built as an
 * escaped mailto link.
 */
using System;
using PureMVC.Interfaces;
using UnityEngine;
using PureMVC.Patterns;

public class OtherSettingCommand : SimpleCommand
{
	public override void Execute(INotification noti)
	{
		if (noti.Name == "E_OnClickUpgrade")
		{
			DataProxy dataProxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
			SendNotification("E_PopUpPurchaseBox");
		}

		// These checks are separate if statements, but each compares a different name, so at most
		// one branch runs for a given notification.
		if (noti.Name == "E_OnClickEditPassword")
		{
			DataProxy dataProxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
			if (dataProxy.HaveLinkedEmailAndMobile())
			{
				AcountMediator acountMediator = Facade.RetrieveMediator("AcountMediator") as AcountMediator;
				acountMediator.OpenEditPassword();
			}
			else
			{
				SendNotification("E_PopUpMessageBox", new PopUpVO()
					{
						message = "請先同步手機﹑電郵。"
						,buttonCallbacks = new ActionStringPair[]
						{
							new ActionStringPair()
							{
								name = "確定"
							}
						}
					});
			}
		}

		if (noti.Name == "E_Website")
		{
			ToWebsite();
		}
		else if (noti.Name == "E_Email")
		{
			DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
			ContactMail(dataProxy.GetMemberCard());
		}
	}

	public void ContactMail(MemberCard currentMember)
	{

		string mailCustomerService = "support@vendor.example";
		string subject = MyEscapeURL("Report a Problem");
		string body = string.Empty;
		// An empty member id means no member account is identified, so the body carries the member
		// card's reference code instead.
		if (string.IsNullOrEmpty(currentMember.member.m_id))
		{
			body += MyEscapeURL("Reference Code: #" + currentMember.GetRefCode());
		}
		else
		{
			body += MyEscapeURL("Member ID : #" + currentMember.member.m_id);
		}
		// Each piece is escaped on its own and then appended. The "\n" is encoded as %0A, so the
		// mail body keeps the line break.
		body += MyEscapeURL("\nMember Name : " + currentMember.member.firstname + " " + currentMember.member.lastname);

		Application.OpenURL("mailto:" + mailCustomerService + "?subject=" + subject + "&body=" + body);
	}

	private string MyEscapeURL(string url)
	{
		return WWW.EscapeURL(url).Replace("+", "%20");
	}

	public void ToWebsite()
	{
		Application.OpenURL("http://www.vendor.example");
	}
}
