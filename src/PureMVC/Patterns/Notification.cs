/*
 * Built by Facade's string SendNotification overloads; the name is fixed at construction, while
 * Body and Type stay writable.
 */
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
	public class Notification 
		: INotification
	{
		private string m_name;

		public Notification(string name, object body = null, string type = null)
		{
			m_name = name;
			Body = body;
			Type = type;
		}

		public virtual string Name
		{
			get { return m_name; }
		}

		public virtual object Body { get; set; }

		public virtual string Type { get; set; }
	}
}
