/*
 * Single entry point that hands proxy calls to a Model, command calls to a Controller, and
 * mediator and notification calls to a View. The constructor builds the three in the order model,
 * controller, view. The controller makes the view itself, since it hears notifications through it.
 * A sent notification only goes to the view's observers, and the controller is one of them, so the
 * same send reaches mediators and commands.
 */
using System;
using System.Collections.Generic;
using PureMVC.Core;
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
	public class Facade 
		: IFacade
		, INotifier
	{
		/// <summary>
		/// The one facade; a subclass's Instance stores what it builds here, so Facade.Instance
		/// returns the same object.
		/// </summary>
		protected static volatile IFacade m_instance;

		protected static readonly object m_staticSyncRoot = new object();

		protected Model m_model;

		protected View m_view;

		protected Controller m_controller;

		/// <summary>
		/// Protected, so instances come from Instance or a subclass; the virtual InitializeFacade
		/// runs here, before any subclass constructor body.
		/// </summary>
		protected Facade()
		{
			InitializeFacade();
		}

		public static IFacade Instance
		{
			get
			{
				if (m_instance == null)
				{
					// Checked again inside the lock so that two threads racing past the first
					// check build only one facade; volatile lets the others see it once it is
					// assigned.
					lock (m_staticSyncRoot)
					{
						if (m_instance == null)
							m_instance = new Facade();
					}
				}
				return m_instance;
			}
		}

		protected virtual void InitializeFacade()
		{
			InitializeModel();
			InitializeController();
			// By now InitializeController has made the view, so this call keeps it.
			InitializeView();
		}

		protected virtual void InitializeModel()
		{
			if (m_model == null)
				m_model = new Model();
		}

		// The controller needs the view to hear notifications, so it makes it if it is not there yet.
		protected virtual void InitializeController()
		{
			if (m_controller != null)
				return;
			InitializeView();
			m_controller = new Controller(m_view);
		}

		protected virtual void InitializeView()
		{
			if (m_view == null)
				m_view = new View();
		}

		// Command
		public void RegisterCommand(string notificationName, Type commandType)
		{
			m_controller.RegisterCommand(notificationName, commandType);
		}

		public void RemoveCommand(string notificationName)
		{
			m_controller.RemoveCommand(notificationName);
		}

		// Proxy
		public void RegisterProxy(IProxy proxy)
		{
			m_model.RegisterProxy(proxy);
		}

		public IProxy RetrieveProxy(string proxyName)
		{
			return m_model.RetrieveProxy(proxyName);
		}

		public bool HasProxy(string proxyName)
		{
			return m_model.HasProxy(proxyName);
		}

		// Mediator
		public void RegisterMediator(IMediator mediator)
		{
			m_view.RegisterMediator(mediator);
		}

		public IMediator RetrieveMediator(string mediatorName)
		{
			return m_view.RetrieveMediator(mediatorName);
		}

		public IMediator RemoveMediator(string mediatorName)
		{
			return m_view.RemoveMediator(mediatorName);
		}

		public bool HasMediator(string mediatorName)
		{
			return m_view.HasMediator(mediatorName);
		}

		public void RemoveAllMediator(List<string> except = null)
		{
			m_view.RemoveAllMediator(except);
		}

		// Notification
		public void SendNotification(string notificationName)
		{
			SendNotification(new Notification(notificationName));
		}

		public void SendNotification(string notificationName, object body)
		{
			SendNotification(new Notification(notificationName, body));
		}

		public void SendNotification(string notificationName, object body, string type)
		{
			SendNotification(new Notification(notificationName, body, type));
		}

		public void SendNotification(INotification notification)
		{
			// Commands run here as well, because the controller registered ExecuteCommand on the
			// view for each command's notification name.
			m_view.NotifyObservers(notification);
		}
	}
}
