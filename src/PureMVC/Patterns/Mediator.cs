/*
 * Links a named mediator to a view built under a parent Transform: CreateView records the parent
 * and prefab name and builds the GameObject, and OnRemove destroys it.
 */
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
	public class Mediator 
		: Notifier
		, IMediator
		, INotifier
	{
		public const string NAME = "Mediator";
		public const string PREFAB_NAME = null;

		public Transform root;

		public int viewCount = 0;
		
		// Mediator名
		protected string m_mediatorName;

		// View
		protected BaseView m_viewComponent;

		protected string m_prefabName = PREFAB_NAME;

		// コンストラクタ
		public Mediator() : this(NAME)
		{
		}

		public Mediator(string mediatorName) : this(mediatorName, null)
		{
		}


		public Mediator(string mediatorName, Object viewComponent) : 
			base()
		{
			// A null name falls back to NAME.
			m_mediatorName = (mediatorName != null) ? mediatorName : NAME;
		}

		// VODAの一覧を返す
		public virtual IList<string> ListNotificationInterests()
		{
			IList<string> list = new List<string>();
			return list;
		}

		// VODAを処理
		public virtual void HandleNotification(INotification notification)
		{
		}

		public virtual void OnRegist()
		{
		}

		/// <summary>
		/// Destroys the GameObject of the view component, if one is set, and clears the reference
		/// so a repeated call does nothing.
		/// </summary>
		public virtual void OnRemove()
		{
			if (ViewComponent)
            {
				GameObject.Destroy(ViewComponent.gameObject);

				m_viewComponent = null;
			}
		}

		public virtual string MediatorName
		{
			get { return m_mediatorName; }
		}

		public virtual BaseView ViewComponent
		{
			get { return m_viewComponent; }
		}

		public virtual string prefabName
		{
			get { return m_prefabName; }
		}

		public virtual void CreateView(Transform root,string prefabName)
        {
			this.root = root;
			m_prefabName = prefabName;
			CreateUI();
        }

		private void CreateUI()
		{
			GameObject go = null;
			// With no prefab name an empty GameObject named after the mediator is created, left
			// without a parent and without a view component.
			if (m_prefabName == null)
			{
				go = new GameObject(m_mediatorName);
			}
			else
			{
				GameObject prefab = PrefabTool.GetPrefabApp<GameObject>(m_prefabName, "main");//ドメイン　mainでセットしておく
				if (prefab != null)
				{
					go = GameObject.Instantiate(prefab);
					// The view component is set only here, from a BaseView on the instantiated
					// object; if none is there it stays null.
					m_viewComponent = go.GetComponent<BaseView>();
				}
				else
				{
					go = new GameObject(m_mediatorName);
					Debug.LogError("No Prefab: " + prefabName);
				}

				if (go != null)
				{
					// Passing false keeps the local position, rotation and scale instead of
					// preserving world placement.
					go.transform.SetParent(root, false);
				}
			}
		}
	}
}
