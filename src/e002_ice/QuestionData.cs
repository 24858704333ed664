/*
 * Question layout data: grid rows and columns plus its detail records, with the list started
 * empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace e002_ice
{
    public class QuestionData
    {
        public int grid_row;
        public int grid_column;
        public List<GameQuestionDetailRecord> detail_datas;
        
        public QuestionData()
        {
            detail_datas = new List<GameQuestionDetailRecord>();
        }
    }
}
