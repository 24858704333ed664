/*
 * Gives commands, mediators and proxies a shortcut for sending notifications; each overload
 * forwards its arguments unchanged to the facade.
 */
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
	public class Notifier 
		: INotifier
	{
		/// <summary>
		/// Read from Facade.Instance when each object is constructed and kept for that object's
		/// lifetime.
		/// </summary>
		private IFacade m_facade = PureMVC.Patterns.Facade.Instance;

		public Notifier()
		{

		}

		public virtual void SendNotification(string notificationName)
		{
			m_facade.SendNotification(notificationName);
		}

		public virtual void SendNotification(string notificationName,object body)
		{
			m_facade.SendNotification(notificationName, body);
		}

		public virtual void SendNotification(string notificationName,object body,string type)
		{
			m_facade.SendNotification(notificationName, body, type);
		}

		public virtual void SendNotification(INotification notification)
		{
			m_facade.SendNotification(notification);
		}

		// Facade
		protected IFacade Facade
		{
			get { return m_facade; }
		}

	}
}
