/*
 * Holds the built-in palette table, shaped as the List<List<List<string>>> that
 * InsectViewPresenter.Init accepts. Init calls the base Init and then ColorSetup, which rebuilds
 * _colorStrings from scratch, so colorStrings stays null until Init has run. The table has five
 * palettes, and each holds three lists of HTML colour strings with five, four and three entries.
 * InsectViewPresenter's ColorSetup reads those lists as cColor, pColor and aColor, and
 * InsectView.Create applies them to its five c, four p and three a image groups.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;
using Newtonsoft.Json;

namespace a009_insect
{
    public class SharedGameViewPresenter : GameViewPresenterBase
    {
        
        /// <summary>
        /// The outer index is the palette, the middle index picks one of its three lists, and the
        /// inner index is the colour within that list.
        /// </summary>
        private List<List<List<string>>> _colorStrings;
        /// <summary>
        /// Read-only access to the same list with no setter, so only ColorSetup replaces it.
        /// </summary>
        public List<List<List<string>>> colorStrings
        {
            get {
                return _colorStrings;
            }
        }

        public void Init()
        {
            base.Init();
            ColorSetup();
        }

        void ColorSetup() {
            // Creating a new list on each call means a second Init replaces the palettes instead
            // of appending to them.
            _colorStrings = new List<List<List<string>>>();

            List<List<string>> cColor1 = new List<List<string>>();
            // Order matters. The first list of each palette becomes cColor, the second pColor and
            // the third aColor, and each entry's position decides which image group receives it.
            // Reordering entries therefore changes which parts take which colour.
            List<string> cColor1Col1 = new List<string>(new string[] { "#FFBFED", "#9D80B8", "#E8A9D7", "#896AA6", "#EBB0DA" });
            List<string> cColor1Col2 = new List<string>(new string[] { "#B7ACCF", "#A796D9", "#AC88C4", "#BF8FB2" });
            List<string> cColor1Col3 = new List<string>(new string[] { "#705EA8", "#7E70C4", "#7566AD" });
            cColor1.Add(cColor1Col1);
            cColor1.Add(cColor1Col2);
            cColor1.Add(cColor1Col3);
            _colorStrings.Add(cColor1);

            List<List<string>> cColor2 = new List<List<string>>();
            List<string> cColor2Col1 = new List<string>(new string[] { "#BAFFFF", "#93CFED", "#ABF0F5", "#5AC8DB", "#AFEFF0" });
            List<string> cColor2Col2 = new List<string>(new string[] { "#78C3CF", "#49B4C4", "#3BA8B8", "#1F83AB" });
            List<string> cColor2Col3 = new List<string>(new string[] { "#32A1BA", "#38B5D1", "#2395C2" });
            cColor2.Add(cColor2Col1);
            cColor2.Add(cColor2Col2);
            cColor2.Add(cColor2Col3);
            _colorStrings.Add(cColor2);

            List<List<string>> cColor3 = new List<List<string>>();
            List<string> cColor3Col1 = new List<string>(new string[] { "#FFC98F", "#F78C65", "#FFBE78", "#E67C52", "#FFB669" });
            List<string> cColor3Col2 = new List<string>(new string[] { "#EB9E86", "#E38D72", "#D1764B", "#B84D3C" });
            List<string> cColor3Col3 = new List<string>(new string[] { "#E8614B", "#DB5C47", "#E35F49" });
            cColor3.Add(cColor3Col1);
            cColor3.Add(cColor3Col2);
            cColor3.Add(cColor3Col3);
            _colorStrings.Add(cColor3);

            List<List<string>> cColor4 = new List<List<string>>();
            List<string> cColor4Col1 = new List<string>(new string[] { "#FED04F", "#F5AB3D", "#FEC459", "#ED9E2B", "#FFC654" });
            List<string> cColor4Col2 = new List<string>(new string[] { "#F7B048", "#E39E39", "#E6934E", "#E39564" });
            List<string> cColor4Col3 = new List<string>(new string[] { "#FFF38F", "#FFDC73", "#FBB64E" });
            cColor4.Add(cColor4Col1);
            cColor4.Add(cColor4Col2);
            cColor4.Add(cColor4Col3);
            _colorStrings.Add(cColor4);

            // The fifth palette sits at index 4. When this table is passed to
            // InsectViewPresenter.Init, an insect's colorId selects its palette by position here,
            // so colorId must stay between 0 and 4.
            List<List<string>> cColor5 = new List<List<string>>();
            List<string> cColor5Col1 = new List<string>(new string[] { "#F0F089", "#D1D17C", "#E6E683", "#B8B86D", "#DEDE7E" });
            List<string> cColor5Col2 = new List<string>(new string[] { "#C2B962", "#ABAB57", "#8C8C40", "#82823A" });
            List<string> cColor5Col3 = new List<string>(new string[] { "#A7B82A", "#99A32A", "#909927" });
            cColor5.Add(cColor5Col1);
            cColor5.Add(cColor5Col2);
            cColor5.Add(cColor5Col3);
            _colorStrings.Add(cColor5);
        }
    }
}
