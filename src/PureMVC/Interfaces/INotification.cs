/*
 * Carried to each observer; Name is read-only, Body and Type settable.
 */
namespace PureMVC.Interfaces
{
	public interface INotification
	{
		string Name { get; }

		object Body { get; set; }

		string Type { get; set; }
	}
}
