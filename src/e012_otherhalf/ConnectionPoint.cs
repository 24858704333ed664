using System;
using UnityEngine;

namespace e012_otherhalf {
	[Serializable]
	public class ConnectionPoint {
		public bool isMatch;
		/// <summary>
		/// Each connection point links two cells; index 0 and 1 of the three arrays describe the
		/// same side.
		/// </summary>
		public GridView[] gridPair = new GridView[2];
		public int[] gridIndex = new int[2];
		public int[] fishIndex = new int[2]; //which fish index does the fish group refers to
	}
}
