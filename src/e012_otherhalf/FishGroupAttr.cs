using System;
using UnityEngine;

namespace e012_otherhalf {
	[Serializable]
	public class FishGroupAttr {
		public int fishGroupTypeIndex;
		public FishGroupType fishGroupType;

		//belongingGridIndex: where does the fish group was set from the beginning (e.g. index: 1, 5, 9, 13, ...)
		public int belongingGridIndex;
		/// <summary>
		/// fishGroupIndex is kept separate from belongingGridIndex, the grid cell set at the start.
		/// </summary>
		public int fishGroupIndex;

		public FishGroupAttr() { }
	}
}
