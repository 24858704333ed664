using System;
using UnityEngine;

namespace e012_otherhalf {
	[Serializable]
	public class GridAttr {
		public int gridIndex;
		/// <summary>
		/// 0-based, as every grid set-up writes them; they index gridAttrPosArray as they are.
		/// </summary>
		public int gridRowPosIndex; //from top to bottom
		public int gridColumnPosIndex; //from left to right
		public int connectionPointsTotal;
		public int connectionPointsAffect;

		/// <summary>
		/// -1 marks a cell with no index assigned yet.
		/// </summary>
		public GridAttr() {
			gridIndex = -1;
		}
	}
}
