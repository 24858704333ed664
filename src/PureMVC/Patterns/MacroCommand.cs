/*
 * Runs a queue of command types in order, creating a fresh instance of each and passing it the
 * same notification.
 */
using System;
using System.Collections.Generic;
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
	public class MacroCommand 
		: Notifier
		, ICommand
		, INotifier
	{
		private IList<Type> m_subCommands;

		public MacroCommand()
		{
			m_subCommands = new List<Type>();
			
			InitializeMacroCommand();
		}

		public virtual void Execute(INotification notification)
		{
			// Each type is taken from the front and removed after it runs, so the list ends empty
			// and a second Execute runs nothing; types that are not ICommand are created but
			// skipped.
			while (m_subCommands.Count > 0)
			{
				var commandType = m_subCommands[0];

				var commandInstance = Activator.CreateInstance(commandType);

				if (commandInstance is ICommand)
				{
					((ICommand)commandInstance).Execute(notification);
				}

				m_subCommands.RemoveAt(0);
			}
		}

		protected virtual void InitializeMacroCommand()
		{
			//子Commandを追加するならここに記述します。
		}

		protected void AddSubCommand(Type commandType)
		{
			m_subCommands.Add(commandType);
		}
	}
}
