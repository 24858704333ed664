/*
 * Serializable Color32 arrays for a fish's body, pattern, tail and fin.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace e012_otherhalf {
	[Serializable]
	public class FishColor {
		public Color32[] body;
		public Color32[] pattern;
		public Color32[] tail;
		public Color32[] fin;
	}
}
