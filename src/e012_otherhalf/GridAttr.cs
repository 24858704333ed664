using System;
using UnityEngine;

namespace e012_otherhalf {
	[Serializable]
	public class GridAttr {
		public int gridIndex;
		/// <summary>
		/// Stored as 1-based; subtract 1 before indexing gridAttrPosArray.
		/// </summary>
		public int gridRowPosIndex; //from top to bottom, need minus 1 while used in the code for computation
		public int gridColumnPosIndex; //from left to right, need minus 1 while used in the code for computation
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
