/*
 * Lists the four fish group types: free, rotate, shift, locked.
 */
namespace e012_otherhalf {
	public enum FishGroupType {
		free,
		rotate,
		shift,
		locked
	}
}
