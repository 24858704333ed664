using System.Collections.Generic;

namespace PureMVC.Interfaces
{
	public interface IMediator
	{
		string MediatorName { get; }

		BaseView ViewComponent { get; }

		IList<string> ListNotificationInterests();

		void HandleNotification(INotification notification);

		// Called by the View once the mediator is registered.
		void OnRegist();

		void OnRemove();
	}
}
