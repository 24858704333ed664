using System;
using System.Collections.Generic;
using PureMVC.Interfaces;

namespace PureMVC.Core
{
	/// <summary>
	/// Maps a notification name to a command type; each notification runs a new instance of it.
	/// </summary>
	public class Controller
	{
		protected View m_view;

		protected IDictionary<string, Type> m_commandMap = new Dictionary<string, Type>();

		public Controller(View view)
		{
			m_view = view;
		}

		public void ExecuteCommand(INotification notification)
		{
			Type commandType;
			if (!m_commandMap.TryGetValue(notification.Name, out commandType))
				return;

			ICommand command = (ICommand)Activator.CreateInstance(commandType);
			command.Execute(notification);
		}

		/// <summary>
		/// Registering a name again replaces its command type.
		/// </summary>
		public void RegisterCommand(string notificationName, Type commandType)
		{
			if (!m_commandMap.ContainsKey(notificationName))
			{
				m_view.RegisterObserver(notificationName, this, ExecuteCommand);
			}
			m_commandMap[notificationName] = commandType;
		}

		public void RemoveCommand(string notificationName)
		{
			if (m_commandMap.Remove(notificationName))
			{
				m_view.RemoveObserver(notificationName, this);
			}
		}
	}
}
