/*
 * Holds a proxy's name, with empty registration and removal hooks for subclasses to override.
 */
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
	public class Proxy 
		: Notifier
		, IProxy
		, INotifier
	{
		//モデル名　継承した場合は上書される
		public static string NAME = "Proxy";

		protected string m_proxyName;

		//コンストラクタ
		//モデル名省略版
		public Proxy() : this(NAME)
		{
		}

		//モデル名指定版
		public Proxy(string proxyName)
		{
			// A null name falls back to the static NAME as it stands at construction time.
			m_proxyName = (proxyName != null) ? proxyName : NAME;
		}

		public virtual void OnRegister()
		{
		}

		public virtual void OnRemove()
		{
		}

		public virtual string ProxyName
		{
			get { return m_proxyName; }
		}
	}
}
