/*
 * Holds a list of member data with a cursor i. GetLocalData returns the entry at i, or null once i
 * reaches the end of the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class OTUploadDataGroup
{
	public List<LocalData> otUploadMemberDatas;
	public int i;
	public Action onUploadComplete;
	public Action<OTUploadDataGroup> uploadNextMember;

	public LocalData GetLocalData()
	{
		if (i < otUploadMemberDatas.Count)
		{
			return otUploadMemberDatas[i];
		}
		return null;
	}

}
