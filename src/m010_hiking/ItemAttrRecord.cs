/*
 * Serializable position index and type for a grid item; both are null when created with the
 * parameterless constructor.
 */
using System;

namespace m010_hiking{
	[Serializable]
	public class ItemAttrRecord{
		public int? pos_index;
		public int? type;

		public ItemAttrRecord(int _posIndex, int _type)
		{
			this.pos_index = _posIndex;
			this.type = _type;
		}

		public ItemAttrRecord()
		{
			this.pos_index = null;
			this.type = null;
		}
	}
}
