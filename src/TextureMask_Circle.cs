/*
 * Shapes each hole as an ellipse: ClipMask fills the quarter ellipse centred on the hole's centre,
 * so DrawFull has nothing to add.
 */
using UnityEngine;

public class TextureMask_Circle : TextureMask {
	protected override void ClipMask ()
	{
		int i = width * width;
		int j = height * height;
		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				float _x = x - width;
				float _y = y - height;
				_x *= _x;
				_y *= _y;

				if ((_x / i + _y / j) > 1f) {
					continue;
				}
				SetColor (x, y, colorMask);
			}
		}
	}

	protected override void DrawFull ()
	{
	}
}
