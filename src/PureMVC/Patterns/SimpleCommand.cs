/*
 * Base for single-step commands; Execute does nothing unless a subclass overrides it.
 */
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
	public class SimpleCommand 
		: Notifier
		, ICommand
		, INotifier 
	{
		public SimpleCommand() 
		{
		
		}

		public virtual void  Execute(INotification notification)
		{
		}
	}
}
