/*
 * Builds a dish colour palette of three entries from hex strings when Init runs, after the base
 * initialisation.
 */
using UnityEngine;
using System.Collections.Generic;

namespace m014_sushimi
{
	public class SharedGameViewPresenter : GameViewPresenterBase
	{
		/// <summary>
		/// Entries stay at the default colour when their string fails to parse.
		/// </summary>
		public Color[] dishColor; // same color set but no hex code

        public override void Init()
        {
            base.Init();

            // basic init
            ColorPoolSetup();
        }

        private void ColorPoolSetup()
        {
            List<string> dishColorHex = new List<string>();
            dishColorHex.Add("#6B6250FF");
            dishColorHex.Add("#437781FF");
            dishColorHex.Add("#E8603FFF");

            dishColor = new Color[dishColorHex.Count];

            for (int i = 0; i < dishColorHex.Count; ++i)
            {
                Color color;
                if (ColorUtility.TryParseHtmlString(dishColorHex[i], out color))
                {
                    dishColor[i] = color;
                }
            }
        }
    }
}
