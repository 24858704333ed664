/*
 * Lists the four fish positions: up, right, bottom, left.
 */
namespace e012_otherhalf {
	public enum FishPosition {
		up,
		right,
		bottom,
		left
	}
}
