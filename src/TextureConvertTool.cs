/*
 * Converts image data: decodes raw bytes into a sprite, masks a texture to a circle, and crops
 * decoded bytes to a centered square.
 */
using UnityEngine;

public class TextureConvertTool
{
    public static Sprite CreateSpriteFromRawBytes(byte[] raw)
    {
        if (raw != null && raw.Length > 0)
        {
            // The 2x2 size is a placeholder that LoadImage replaces with the decoded image's size;
            // the pivot is centered.
            Texture2D tmpText = new Texture2D(2, 2, TextureFormat.Alpha8, false);
            tmpText.LoadImage(raw);
            return Sprite.Create(tmpText, new Rect(0.0f, 0.0f, tmpText.width, tmpText.height), new Vector2(0.5f, 0.5f));
        }
        return null;
    }

    public static Texture2D CalculateTexture(int h, int w, float r, float cx, float cy, Texture2D sourceTex)
    {
        Color[] pix = sourceTex.GetPixels(0, 0, sourceTex.width, sourceTex.height);
        Texture2D destTex = new Texture2D(w, h);

        for (int i = 0; i < h * w; i++) {
            // Walks destination pixels row by row: with w = 4, i = 6 gives row 1, col 2, and pix
            // is read at the same flat index.
            int row = Mathf.FloorToInt((float)i / (float)w),
                col = Mathf.FloorToInt((float)i - (row * w));
            float squaredRadius = r * r;

            // Pixels within distance r of (cx, cy) keep their color; all others become
            // transparent.
            if(squaredRadius >= ((col-cx)*(col-cx) + ((row-cy) * (row-cy)))) {
                destTex.SetPixel(col, row, pix[i]);
            }else {
                destTex.SetPixel(col, row, Color.clear);
            }
        }
        destTex.Apply();
        return destTex;
    }
    public static Texture2D TrimToSquare(byte[] rawImage) {
        Sprite uploadedImg = TextureConvertTool.CreateSpriteFromRawBytes(rawImage);

        var lessSide = uploadedImg.texture.height > uploadedImg.texture.width ? uploadedImg.texture.width : uploadedImg.texture.height;
        var greaterSide = uploadedImg.texture.height > uploadedImg.texture.width ? uploadedImg.texture.height : uploadedImg.texture.width;
        var texture = new Texture2D(lessSide, lessSide);
        // The crop is centered on the longer side: 300 wide by 200 high gives offsetX 50, offsetY
        // 0 and a 200x200 square.
        var offsetX = uploadedImg.texture.height > uploadedImg.texture.width ? 0 : (greaterSide - lessSide) / 2;
        var offsetY = uploadedImg.texture.height > uploadedImg.texture.width ? (greaterSide - lessSide) / 2 : 0;
        texture.SetPixels(uploadedImg.texture.GetPixels(offsetX,offsetY,lessSide, lessSide));
        texture.Apply();

        return texture;
    }
}
