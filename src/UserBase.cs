/*
 * User profile with names, level, experience and a per-scope BPI list. GetScopeBPI returns the
 * first entry whose name equals scopeName, or null when none matches or the list is null.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserBase
{
	public string m_id;
	public string firstname{get;set;}
	public string lastname{ get;set;}
	public string name_display{ get;set;}
	public List<ScopeBPI> scope_bpi{ get;set;}
	public int level { get; set; }
	public int? exp { get; set; }

	public ScopeBPI GetScopeBPI(string scopeName)
	{
		if (scope_bpi != null)
		{
			for (int i = 0; i < scope_bpi.Count; i++)
			{
				if (scope_bpi[i].name == scopeName)
				{
					return scope_bpi[i];
				}
			}
		}
		return null;
	}


	public string GetDisplayName()
	{
		if (!string.IsNullOrEmpty(name_display))
		{
			return name_display;
		}
		// This fixed label is used when name_display is null or empty.
		return "用戶";
	}
}
