/*
 * Serializable attributes of one ice block. The default constructor leaves the index, bomb flag
 * and column null and the value empty; the other constructor stores the number as text.
 */
using UnityEngine;

namespace e002_ice
{
    [System.Serializable]
	public class IceAttrRecord
	{
		public int? ice_index;
		public string value;
		public int? column_index;
        public bool? is_bomb;

		public IceAttrRecord()
		{
			ice_index = null;
            is_bomb = null;
			column_index = null;
			value = string.Empty;
		}

		public IceAttrRecord(int index, bool _isBomb, int? _columnIndex ,int _value)
		{
			ice_index = index;
			is_bomb = _isBomb;
			column_index = _columnIndex;
			value = _value.ToString();
		}
	}
}
