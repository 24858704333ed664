/*
 * A game view that only holds the AudioClip field bgm.
 */
using UnityEngine;
namespace e008_fromsmalltobig
{
	public class SoundView : GameViewBase
	{
		public AudioClip bgm;
	}
}
