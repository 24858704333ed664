/*
 * Model keys proxies by ProxyName and calls OnRegister after storing one.
 */
namespace PureMVC.Interfaces
{
	public interface IProxy
	{
		string ProxyName { get; }

		void OnRegister();

		void OnRemove();
	}
}
