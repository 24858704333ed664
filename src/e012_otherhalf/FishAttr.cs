/*
 * Holds one fish's pattern and color ids; the copy constructor duplicates both values.
 */
using System;
using UnityEngine;

namespace e012_otherhalf {
	[Serializable]
	public class FishAttr {
		public int patternId;
		public int colorId;

		public FishAttr() { }
		public FishAttr(FishAttr attr) {
			patternId = attr.patternId;
			colorId = attr.colorId;
		}
	}
}
