/*
 * Stores proxies by ProxyName for the facade to find; retrieving a name never registered gives
 * null.
 */
using System.Collections.Generic;
using PureMVC.Interfaces;

namespace PureMVC.Core
{
	/// <summary>
	/// Keeps the proxies by name.
	/// </summary>
	public class Model
	{
		protected IDictionary<string, IProxy> m_proxyMap = new Dictionary<string, IProxy>();

		public void RegisterProxy(IProxy proxy)
		{
			// The same name again replaces the earlier proxy, whose OnRemove is not called.
			m_proxyMap[proxy.ProxyName] = proxy;
			proxy.OnRegister();
		}

		public IProxy RetrieveProxy(string proxyName)
		{
			IProxy proxy;
			m_proxyMap.TryGetValue(proxyName, out proxy);
			return proxy;
		}

		public bool HasProxy(string proxyName)
		{
			return m_proxyMap.ContainsKey(proxyName);
		}
	}
}
