/*
 * Holds a grid size as row and column counts.
 */
namespace l002_antonym {
    public class QuestionData {
        public int grid_row;
        public int grid_column;
    
        public QuestionData () { 
            
        }
    }
}
