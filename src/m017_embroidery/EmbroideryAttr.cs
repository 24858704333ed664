/*
 * Holds three integer ids and a color, all set once by the constructor; the fields are private and
 * this class never reads them.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
namespace m017_embroidery
{
    public class EmbroideryAttr
    {
        int bgId;
        int fgId;
        int mgId;
        Color color;
        public EmbroideryAttr(int _bgId, int _fgId, int _mgId, Color _color)
        {
            bgId = _bgId;
            mgId = _mgId;
            fgId = _fgId;
            color = _color;
        }

    }
}
