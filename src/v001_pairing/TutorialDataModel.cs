/*
 * Holds the text, colours and layout sizes for the pairing tutorial. Init must run first: it sets
 * up one tutorial with one goal, sums totalList into tutorialGoalsCount, and turns the six
 * colour-code pairs into BlocksColor entries. SetTutorial then writes the title and hint strings;
 * the hint array is sized by that goal count. The two Cal methods convert canvas sizes into block
 * and gap sizes, and the panel method depends on values from the map method.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace v001_pairing
{
    public class TutorialDataModel : TutorialDataModelBase<TutorialDataModel>
    {
        [Serializable]
        public class TutStringGroup
        {
            public string[] hintTxt;
        }
        public TutStringGroup[] tutString;


        /// <summary>
        /// Sum of totalList; it sizes tutString, so calling SetTutorialText before Init allocates
        /// an empty array and writing index 0 then throws.
        /// </summary>
        private int tutorialGoalsCount;
        public List<BlockDragView> blockDragViewsInMap;

        public int[,] layout;
        public int[,] layoutTagetPlayerAns;

        //Unit is pixel
        public int unitBlockSpace;  //Map Block (Space from colume to colume); calculate by algorithm(88 is a const value)  
        public int unitBlockSize;   //Map Block; calculate by unityCanvas Size/mapLength and unitBlockSpace
        public float unfilledPanelBlockSize;
        public float unfilledPanelBlockSpace;

        public int mapLength;
        public int countGridsNum;


        public List<BlockQuestion> blockQuestions;
        public BlocksColor[] blocksColor;

        public Action onAnsCorrect;

        BlocksColorCode[] blocksColorCode = new BlocksColorCode[]
        {
            new BlocksColorCode(){ colorSetA = "#ee653a", colorSetB = "#fee69e" },
            new BlocksColorCode(){ colorSetA = "#3ac0c0", colorSetB = "#ddfcda" },
            new BlocksColorCode(){ colorSetA = "#aed246", colorSetB = "#eafc9a" },
            new BlocksColorCode(){ colorSetA = "#fbb94e", colorSetB = "#fff38f" },
            new BlocksColorCode(){ colorSetA = "#db5757", colorSetB = "#fde5e6" },
            new BlocksColorCode(){ colorSetA = "#fffbe3", colorSetB = "#e5d898" },
        };

        public TutorialDataModel()
        {

        }

        public void Init()
        {
            totalList = new int[1] { 1 };
            tutLevelList = new int[1] { 1 };

            tutorialGoalsCount = 0;
            for (int i = 0; i < totalList.Length; i++)
                tutorialGoalsCount += totalList[i];

            blocksColor = new BlocksColor[blocksColorCode.Length];
            for (int i = 0; i < blocksColor.Length; i++)
            {
                blocksColor[i] = new BlocksColor();

                Color colorCode;
                // A colour string that fails to parse falls back to white instead of stopping
                // Init.
                if (ColorUtility.TryParseHtmlString(blocksColorCode[i].colorSetA, out colorCode))
                {
                    blocksColor[i].colorSetA = colorCode;
                }
                else
                {
                    blocksColor[i].colorSetA = Color.white;
                }

                if (ColorUtility.TryParseHtmlString(blocksColorCode[i].colorSetB, out colorCode))
                {
                    blocksColor[i].colorSetB = colorCode;
                }
                else
                {
                    blocksColor[i].colorSetB = Color.white;
                }
            }
        }

        public void SetTutorial()
        {
            SetTutorialTitles();
            SetTutorialText();
        }

        void SetTutorialTitles()
        {
            tutorialTitles = new string[1];
            tutorialTitles[0] = "教學1 ：「拉動」圖騰放置教學";
        }

        public void SetQuickRecapString()
        {
            quickRecapString = new string[1];
            quickRecapString[0] = "1. 根據圖騰柱的數量及形狀，\n把合適的圖騰柱放進空牆，直至將空牆填滿。";
        }

        public string[] GetQuickRecapString()
        {
            return quickRecapString;
        }

        void SetTutorialText()
        {
            //HintText
            tutString = new TutStringGroup[tutorialGoalsCount];
            // Only entry 0 is filled, which matches the goal count of 1 set in Init.
            tutString[0] = new TutStringGroup();/*1-1*/
            tutString[0].hintTxt = new string[7]{ /*教學1*/
                "「圖騰拼圖」是一款考驗<color=#F05B5BFF>視覺空間</color>的遊戲。",
                "畫面右邊有著不同形狀的圖騰，\n而左邊的「凹陷」地方代表能放置圖騰的位置。",
                "你需要用圖騰把左邊的「凹陷」地方<color=#F05B5BFF>全部填滿</color>。",
                "留意到嗎？將「<color=#db5757ff>紅色</color>」圖騰放置到這個位置，\n餘下的可放置範圍正好可以放入「<color=#fbb94eff>黃色</color>」圖騰。",
                "請你「<color=#F05B5BFF>按緊</color>」右邊的「<color=#db5757ff>紅色</color>」圖騰，\n一直拉動到左邊適當位置，然後放手。",
                "請你「<color=#F05B5BFF>按緊</color>」右邊的「<color=#fbb94eff>黃色</color>」圖騰，\n一直拉動到左邊適當位置，然後放手。",
                "做得好！你已經完成教學。\n<color=#F05B5BFF>(如果你還未清楚玩法，可以在下一頁\n點擊「重溫」來重新開始教學。)</color>",
            };
        }

        public void CalUnitSpaceAndSize(float mapSize)
        {
            // mapLength must be positive. Example: mapSize 960 and mapLength 8 give a space of
            // (int)(960 / 96) = 10, then a size of (int)(960 - 10 * 9) / 8 = 870 / 8 = 108 by
            // integer division. mapLength + 1 gaps surround mapLength blocks, and fractional
            // pixels are dropped.
            unitBlockSpace = (int)(mapSize / (88 + (float)mapLength));
            unitBlockSize = (int)(mapSize - unitBlockSpace * (mapLength + 1)) / mapLength;
        }

        //unitBlockSpace => width / (default value(88) + mapLength)
        //unitBlockSize => (Map width - (unitBlockSpace * (mapLength + 1))) / mapLength
        public void CalUnfilledPanelSize(float unfilledBlocksPanelSize)
        {
            // Uses unitBlockSize and unitBlockSpace, so call after CalUnitSpaceAndSize. The panel
            // block is one sixteenth of the panel, and its gap keeps the map's gap-to-block ratio.
            // For example, a panel of 800 gives a block size of 50, and with the map values above
            // the gap is 50 * 10 / 108 ≈ 4.63.
            unfilledPanelBlockSize = unfilledBlocksPanelSize / 16.0f;
            unfilledPanelBlockSpace = unfilledPanelBlockSize * (float)unitBlockSpace / unitBlockSize;
        }


    }
}
