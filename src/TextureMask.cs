/*
 * Builds a texture the size of this Image filled with a translucent background and cuts soft-edged
 * holes into it at the given rects, showing the result as the Image's sprite. For each hole
 * AddMask sizes one quadrant buffer, ClipMask and DrawFull shape it, Gradients fades its edge, and
 * Copy mirrors it four ways into the texture before Apply uploads it. These steps share width,
 * height, startX, startY and aryColor, so they must run in that order; aryColor holds the quadrant
 * until Copy swaps in the whole texture. Subclasses change the shape by overriding ClipMask and
 * DrawFull.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent (typeof (Image))]
public class TextureMask : MonoBehaviour {
	public Rect[] aryRect;
	public MaskPivot[] maskPivot;
	[Range(0, 100)] public int gradients;

	public Color colorBackground = new Color (0f, 0f, 0f, 0.8f);
	public Color colorMask = Color.clear;

	protected Texture2D texture;
	protected Color[] aryColor;
	protected int width;
	protected int height;
	protected int startX;
	protected int startY;

	public virtual void Start ()
	{
		RectTransform rt = GetComponent<RectTransform> ();
		// Nothing is built unless both anchors are centred.
		if (rt.anchorMax != new Vector2 (0.5f, 0.5f)) {
			return;
		}
		if (rt.anchorMin != new Vector2 (0.5f, 0.5f)) {
			return;
		}

		CreateTexture ();

		for (int i = 0; i < aryRect.Length; i++) {        // Matching Rect with MaskPivot
			if (maskPivot != null) {
				if (maskPivot.Length > i) {
					switch (maskPivot [i]) {
					case MaskPivot.Left_Bottom:
						AddMask (aryRect [i]);
						break;
					case MaskPivot.Top:
						// Top shifts the rect by half the width and the full height before use;
						// rects without a matching pivot are used as given.
						aryRect [i].x += rt.sizeDelta.x * 0.5f;
						aryRect [i].y += rt.sizeDelta.y;
						AddMask (aryRect [i]);
						break;
					default:
						AddMask (aryRect [i]);
						break;
					}
				} else {
					AddMask (aryRect [i]);
				}
			} else {
				AddMask (aryRect [i]);
			}
		}
	}

	public virtual void AddMask (Rect rect)
	{
		// Rect x and y become the hole centre in texture pixels. With a 100x60 rect at (200,150)
		// and gradients 10, the quadrant is 60x40, starting at (140,110).
		rect = new Rect ((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height);
		width = (int)(rect.width / 2f) + gradients;
		height = (int)(rect.height / 2f) + gradients;
		startX = (int)rect.x - width;
		startY = (int)rect.y - height;
		aryColor = new Color[width * height];
		for (int i = 0; i < aryColor.Length; i++) {
			aryColor [i] = colorBackground;
		}

		ClipMask ();
		DrawFull ();
		Gradients ();
		Copy ();
		Apply ();
	}

	protected virtual void CreateTexture ()
	{
		Vector2 _size = GetComponent<RectTransform> ().sizeDelta;
		texture = new Texture2D ((int)_size.x, (int)_size.y);
		aryColor = texture.GetPixels ();
		for (int i = 0; i < aryColor.Length; i++) {
			aryColor [i] = colorBackground;
		}

		Apply ();
	}

	/// <summary>
	/// Marks the quadrant's edge row and column; DrawFull then fills each column down to them, so
	/// the base shape is the full quadrant.
	/// </summary>
	protected virtual void ClipMask ()
	{
		for (int x = 0; x < width; x++) {
			SetColor (x, 0, colorMask);
		}
		for (int y = 0; y < height; y++) {
			SetColor (0, y, colorMask);
		}
	}

	protected virtual void DrawFull()
	{
		for (int x = 0; x < width; x++) {
			for (int y = height - 1; y >= 0; y--) {
				Color tmpColor = new Color ();
				if (!GetColor(x, y, ref tmpColor)) {
					break;
				}
				if (tmpColor == colorMask) {
					break;
				}
				SetColor (x, y, colorMask);
			}
		}
	}

	protected virtual void Gradients ()
	{
		Dictionary<int, int> dict = new Dictionary<int, int> ();
		int level = 0;

		// Along each column and then each row, the first gradients mask pixels get levels 1, 2,
		// and so on, and a pixel reached twice keeps its lower level.
		Func<int, int, bool> func = (int x, int y) => {     // Return true if Stop Continue 
			int key = GetPoint (x, y, width);
			if (key < 0 || key >= aryColor.Length || aryColor[key] == colorBackground)
				return false;
			level++;
			if (!dict.ContainsKey (key)) {
				dict.Add (key, level);
			} else if (dict[key] > level) {
				dict[key] = level;
			}

			if (level >= gradients) {
				level = 0;
				return true;
			}

			return false;
		};

		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				if (func(x, y))
					break;
			}
		}

		for (int y = 0; y < height; y++) {
			for (int x = 0; x < width; x++) {
				if (func (x, y))
					break;
			}
		}

		// With gradients 4 the step is 0.2, so levels 1 to 4 blend 20% to 80% toward colorMask;
		// with 0 each recorded pixel becomes colorMask and there is no fade.
		float tmp = 1f / (gradients + 1);
		foreach (KeyValuePair<int, int> pair in dict) {
			aryColor [pair.Key] = Color.Lerp (colorBackground, colorMask, tmp * pair.Value);
		}
	}

	protected virtual void Copy ()
	{
		// Starts from the texture's current pixels so earlier holes remain, and background pixels
		// are skipped below.
		Color[] aTextureColors = texture.GetPixels ();
		Color currentColor = Color.white;
		int x;
		int y;
		int pixelX = 0;
		int pixelY = 0;

		Action func = () => {
			int pixelKey = GetPoint (pixelX, pixelY, texture.width);
			if (pixelKey < 0 || pixelKey >= aTextureColors.Length)
				return;
			// The column check stops pixels past the texture's side wrapping into the next row.
			if (pixelX < 0 || pixelX >= texture.width)
				return;
			if (currentColor == colorBackground)        // Check Ignore Color
				return;

			aTextureColors[pixelKey] = currentColor;
		};

		for (x = 0; x < width; x++) {
			for (y = 0; y < height; y++) {
				currentColor = aryColor [GetPoint (x, y, width)];

				pixelX = x + startX;
				pixelY = y + startY;
				func ();

				pixelX = x + startX;
				// Each quadrant pixel is mirrored across the hole centre; with width 60 and startX
				// 140, x 0 lands on columns 140 and 259.
				pixelY = startY + height * 2 - y - 1;
				func ();

				pixelX = startX + width * 2 - x - 1;
				pixelY = y + startY;
				func ();

				pixelX = startX + width * 2 - x - 1;
				pixelY = startY + height * 2 - y - 1;
				func ();
			}
		}

		// From here aryColor is the whole texture, which Apply uploads.
		aryColor = aTextureColors;
	}

	protected virtual void Apply ()
	{
		texture.SetPixels (aryColor);
		texture.Apply ();
		Sprite rect = Sprite.Create (texture, new Rect (0f, 0f, texture.width, texture.height), Vector2.zero);
		GetComponent<Image> ().sprite = rect;
	}

	protected virtual bool SetColor(int x, int y, Color color)
	{
		int key = GetPoint (x, y, width);
		// The x check keeps a coordinate outside the quadrant's width from wrapping into another
		// row.
		bool result = (key >= 0 && key < aryColor.Length) && (x >= 0 && x < width);
		if (result) {
			aryColor [key] = color;
		}
		return result;
	}

	protected virtual bool GetColor(int x, int y, ref Color color)
	{
		int key = GetPoint (x, y, width);
		bool result = (key >= 0 && key < aryColor.Length) && (x >= 0 && x < width);
		if (result) {
			color = aryColor[key];
		}
		return result;
	}

	protected virtual int GetPoint(int x, int y, int w)
	{
		return x + y * w;
	}
}
