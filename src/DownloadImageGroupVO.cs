/*
 * Caches downloaded images by name as raw bytes and builds each Sprite on demand. AddImage stores
 * bytes under a new name, or replaces an existing entry's bytes through ImageVO.AddData. AddData
 * also drops the cached Sprite, so the next read of sprite rebuilds it with
 * TextureConvertTool.CreateSpriteFromRawBytes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DownloadImageGroupVO
{
    public Dictionary<string, ImageVO> imageVOs = new Dictionary<string, ImageVO>();

    public ImageVO GetImageVOByName(string name)
    {
        ImageVO iv = null;
        if(imageVOs.TryGetValue(name, out iv))
        {
            return iv;
        }
        // A missing name gives null rather than throwing.
        return null;
    }

    public void AddImage(string name,byte[] rawData)
    {
        ImageVO iv = null;
        if(imageVOs.TryGetValue(name, out iv))
        {
            iv.AddData(rawData);
        }
        else
        {
            imageVOs.Add(name, new ImageVO(){rawData = rawData});
        }
    }

    public void RemoveImageVO(string name)
    {
        ImageVO iv = GetImageVOByName(name);
        if(iv != null)
        {
            imageVOs.Remove(name);
        }
    }
}

public class ImageVO
{
    public byte[] rawData;
    
    private Sprite _sprite;
    public Sprite sprite
    {
        get
        {
            if (_sprite == null)
            {
                _sprite = TextureConvertTool.CreateSpriteFromRawBytes(rawData);
            }
            return _sprite;
        }
    }

    public void AddData(byte[] rawData)
    {
        this.rawData = rawData;
        // Clearing the cache keeps the Sprite from showing old bytes after a replacement.
        _sprite = null;
    }
}
