using System;
using System.Collections.Generic;
using PureMVC.Interfaces;

namespace PureMVC.Core
{
	/// <summary>
	/// Keeps the mediators by name and, per notification name, the observers (a mediator's
	/// HandleNotification, or the controller) in the order they were added.
	/// </summary>
	public class View
	{
		protected IDictionary<string, IMediator> m_mediatorMap = new Dictionary<string, IMediator>();

		protected IDictionary<string, List<KeyValuePair<object, Action<INotification>>>> m_observerMap = new Dictionary<string, List<KeyValuePair<object, Action<INotification>>>>();

		public void RegisterObserver(string notificationName, object context, Action<INotification> notify)
		{
			List<KeyValuePair<object, Action<INotification>>> observers;
			if (!m_observerMap.TryGetValue(notificationName, out observers))
			{
				observers = new List<KeyValuePair<object, Action<INotification>>>();
				m_observerMap[notificationName] = observers;
			}
			observers.Add(new KeyValuePair<object, Action<INotification>>(context, notify));
		}

		public void RemoveObserver(string notificationName, object context)
		{
			List<KeyValuePair<object, Action<INotification>>> observers;
			if (!m_observerMap.TryGetValue(notificationName, out observers))
				return;
			observers.RemoveAll(o => o.Key == context);
			if (observers.Count == 0)
				m_observerMap.Remove(notificationName);
		}

		/// <summary>
		/// The observers are copied first: one added while this notification runs does not get it,
		/// one removed meanwhile still does.
		/// </summary>
		public void NotifyObservers(INotification notification)
		{
			List<KeyValuePair<object, Action<INotification>>> observers;
			if (!m_observerMap.TryGetValue(notification.Name, out observers))
				return;
			foreach (var observer in observers.ToArray())
			{
				observer.Value(notification);
			}
		}

		/// <summary>
		/// A second mediator under a name already registered is ignored.
		/// </summary>
		public void RegisterMediator(IMediator mediator)
		{
			if (m_mediatorMap.ContainsKey(mediator.MediatorName))
				return;
			m_mediatorMap[mediator.MediatorName] = mediator;

			IList<string> interests = mediator.ListNotificationInterests();
			foreach (string name in interests)
			{
				RegisterObserver(name, mediator, mediator.HandleNotification);
			}

			mediator.OnRegist();
		}

		public IMediator RetrieveMediator(string mediatorName)
		{
			IMediator mediator;
			m_mediatorMap.TryGetValue(mediatorName, out mediator);
			return mediator;
		}

		public IMediator RemoveMediator(string mediatorName)
		{
			IMediator mediator;
			if (!m_mediatorMap.TryGetValue(mediatorName, out mediator))
				return null;

			foreach (string name in mediator.ListNotificationInterests())
			{
				RemoveObserver(name, mediator);
			}
			m_mediatorMap.Remove(mediatorName);

			mediator.OnRemove();
			return mediator;
		}

		public bool HasMediator(string mediatorName)
		{
			return m_mediatorMap.ContainsKey(mediatorName);
		}

		public void RemoveAllMediator(List<string> except)
		{
			foreach (string mediatorName in new List<string>(m_mediatorMap.Keys))
			{
				if (except == null || !except.Contains(mediatorName))
					RemoveMediator(mediatorName);
			}
		}
	}
}
