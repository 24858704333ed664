/*
 * Holds two grid integers together with a list of question detail records; the list is created
 * empty in the constructor.
 */
using System.Collections.Generic;

namespace m017_embroidery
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
