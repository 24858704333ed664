/*
 * Rounds the hole's corners: ClipMask moves a quarter disc of radius rounded into the outer
 * corner, and DrawFull fills each column down to its arc.
 */
using UnityEngine;

public class TextureMask_RoundedRectangle : TextureMask {
	public int rounded;

	public override void AddMask (Rect rect)
	{
		// With a 100x60 rect, a rounded of 50 ends up as 30.
		rounded = Mathf.Clamp (rounded, 0, (int)(rect.width / 2f));
		rounded = Mathf.Clamp (rounded, 0, (int)(rect.height / 2f));
		base.AddMask (rect);
	}

	protected override void ClipMask ()
	{
		Vector2 center = new Vector2 (width, height);
		Vector2 clampCenter = Vector2.zero;
		clampCenter.x = width - rounded + 1;
		clampCenter.y = height - rounded;
		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				if (Vector2.Distance (center, new Vector2 (x, y)) > rounded) {
					continue;
				}
				SetColor (x - (int)clampCenter.x, y - (int)clampCenter.y, colorMask);
			}
		}
	}
}
