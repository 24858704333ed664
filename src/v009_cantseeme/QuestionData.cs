/*
 * Grid size plus the question's detail records, with the list created empty.
 */
using System.Collections.Generic;
namespace v009_cantseeme{
public class QuestionData{
    public int grid_row;
    public int grid_column;
    public List<GameQuestionDetailRecord> detail_datas;
    public QuestionData(){
        detail_datas = new List<GameQuestionDetailRecord>();
    }
}
}
