/*
 * Grid size plus a list of card detail records for one question. The list starts empty.
 */
using ELLEVO;
using System.Collections.Generic;

namespace a013_dropcard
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
