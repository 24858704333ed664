/*
 * Manages a fixed set of lanes and their hint labels. Init must run first. It builds two tables
 * indexed [mode][lane], with four lanes per mode: one holds each lane's DiffCondition and the
 * other its hint text. ActiveLines hides every lane, then enables the first linesNum lanes and
 * gives each one its mode and table entries. The tutorial methods do the same with mode 0's
 * entries, and Condition reads back what a lane was given.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace f008_colorshape
{
    public class LineViewPresenter : GameViewBase
    {
        public LineView[] listOfLines;
        public Text[] hints;
        /// <summary>
        /// Null until HintsWordsList runs, so Init must come before ActiveLines or
        /// TutorialActiveMode.
        /// </summary>
        private List<List<string>> hintsWords = null;

        private List<List<DiffCondition>> defaultCondition;

        public void Init()
        {
            HintsWordsList();
            DiffConditionList();
        }

        public void DiffConditionList() {
            // Mode 0 is Color, Type, Type, Color; mode 1 is the same row with Color and Type
            // swapped.
            defaultCondition = new List<List<DiffCondition>>();

            var firstMode = new List<DiffCondition>();
            firstMode.Add(DiffCondition.Color);
            firstMode.Add(DiffCondition.Type);
            firstMode.Add(DiffCondition.Type);
            firstMode.Add(DiffCondition.Color);

            var secondMode = new List<DiffCondition>();
            secondMode.Add(DiffCondition.Type);
            secondMode.Add(DiffCondition.Color);
            secondMode.Add(DiffCondition.Color);
            secondMode.Add(DiffCondition.Type);


            defaultCondition.Add(firstMode);
            defaultCondition.Add(secondMode);
        }

        public void HintsWordsList()
        {
            hintsWords = new List<List<string>>();

            var firstMode = new List<string>();
            firstMode.Add("顏色");
            firstMode.Add("形狀");
            firstMode.Add("形狀");
            firstMode.Add("顏色");

            var secondMode = new List<string>();
            secondMode.Add("形狀");
            secondMode.Add("顏色");
            secondMode.Add("顏色");
            secondMode.Add("形狀");


            hintsWords.Add(firstMode);
            hintsWords.Add(secondMode);
        }

        /// <summary>
        /// Returns whatever condition the lane last received through SetMode.
        /// </summary>
        public DiffCondition Condition(int index) {
            return listOfLines[index].condition;
        }

        public void LinesAnimation() {
            foreach (var each in listOfLines) {
                each.StartAnim();
            }
        }

        /// <summary>
        /// linesNum is a count here. With linesNum 3 and mode 1, lanes 0 to 2 get Type, Color,
        /// Color and their hints, and lane 3 stays hidden. linesNum must not exceed four or the
        /// lengths of listOfLines and hints.
        /// </summary>
        public void ActiveLines(int linesNum, int mode)
        {
            foreach (var each in listOfLines) {
                each.ObjectEnable(false);
            }

            for (var i = 0; i < linesNum; i++) {
                listOfLines[i].ObjectEnable(true);
                listOfLines[i].SetMode(mode, defaultCondition[mode][i]);
                hints[i].text = hintsWords[mode][i];
            }
        }

        public void TutorialActiveLine(int linesNum) {
            foreach (var each in listOfLines) {
                each.ObjectEnable(false);
            }

            // Mode 2 hides both lane visuals but still records mode 0's condition; hint text is
            // left as it was.
            for (var i = 0; i < linesNum; i++) {
                listOfLines[i].ObjectEnable(true);
                listOfLines[i].SetMode(2, defaultCondition[0][i]);
            }
        }

        public void TutorialActiveMode(int linesNum) {
            // linesNum is used here as a lane index, not a count. The condition always comes from
            // entry linesNum of mode 0, as does the hint.
            listOfLines[linesNum].SetMode(0, defaultCondition[0][linesNum]);
            hints[linesNum].text = hintsWords[0][linesNum];
        }

        /// <summary>
        /// Clears only the first linesNum hint labels.
        /// </summary>
        public void RemoveAllHints(int linesNum) {
            for (var i = 0; i < linesNum; i++) {
                hints[i].text = string.Empty;
            }
        }
    }
}
