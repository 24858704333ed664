/*
 * Controller builds a fresh instance to run each matching notification.
 */
namespace PureMVC.Interfaces
{
	public interface ICommand
	{
		void Execute(INotification notification);
	}
}
