/*
 * Builds and updates one in-memory play record for the colour-shape game. GameRecordModel keeps a
 * GameRecord that nests stages, then questions, then question detail entries, beside a flat list
 * of input records. CreateRecord has to run first, and apart from SaveStats each public method
 * that reads record does nothing while it is null. Start methods add or replace entries keyed by
 * stage_index and question_index. End, marks and info methods find those entries again by the same
 * keys and fill in fields. When a stage, question or detail lookup misses, it logs a warning and
 * returns a fresh object that is never added to the record.
 */
using System.Collections.Generic;
using UnityEngine;
using ELLEVO;

namespace f008_colorshape
{
    /// <summary>
    /// Start, Awake and OnLevelWasLoaded all point the shared instance field at this component, so
    /// static access reaches the object in the loaded scene.
    /// </summary>
    public class GameRecordModel : GameRecordModelBase<GameRecordModel>
    {
        #region ===== Attribute =====

        /// <summary>
        /// Null until CreateRecord runs.
        /// </summary>
        public GameRecord record { get; set; }   

        #endregion

        #region ===== Base Method =====

        // Use this for initialization
        // 場景第一次被使用時(以後轉場景時不會執行) 
        void Start() {         
            instance = this;
        }

        // 場景被使用之後(包括第一次) 
        void OnLevelWasLoaded(int level) {
            instance = this;
        }
        
        // 場景被使用之後(包括第一次) 
        void Awake() {
            instance = this;
        }

        // 場景被釋放前會執行
        void OnDestroy() {
        }
        
        #endregion

        #region ===== Save Information ===== 
        
        /// <summary>
        /// Upserts a stage by stage_index. A new index is appended. An existing one is replaced by
        /// stageRec, which first takes over the old entry's questionRecords, so restarting a stage
        /// resets its times and marks but keeps the questions already stored under it.
        /// </summary>
        private void SetStartStageRecord( int stageIndex, GameStageRecord stageRec )
        {
            int recIndex = record.stageRecords.FindIndex( x => x.stage_index == stageIndex );

            if( recIndex == -1 ){
                record.stageRecords.Add( stageRec );
            }else{
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                stageRec.questionRecords =  record.stageRecords[ recIndex ].questionRecords;
                record.stageRecords[ recIndex ] = stageRec;
            }
        }

        /// <summary>
        /// Upserts a question by question_index inside the stage from GetStageRecord, and a
        /// replacement inherits the old questionDetailRecords. If the stage was never started, the
        /// question goes into GetStageRecord's unstored fallback and is not kept in record.
        /// </summary>
        private void SetStartQuestionRecord( int stageIndex, int questionIndex, GameQuestionRecord qRec )
        {
            GameStageRecord sRec = GetStageRecord( stageIndex );
            List<GameQuestionRecord> qRecList = sRec.questionRecords;
            int recIndex = qRecList.FindIndex( x => x.question_index == questionIndex );

            if( recIndex == -1 ){
                qRecList.Add( qRec );
            }else{
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                qRec.questionDetailRecords =  qRecList[ recIndex ].questionDetailRecords;
                qRecList[ recIndex ] = qRec;
            }
        }
        
        /// <summary>
        /// Returns the stored stage with this index, or null when record is null. On a miss it logs
        /// and returns a new GameStageRecord that is not added to stageRecords, so any write a
        /// caller makes to it leaves record unchanged.
        /// </summary>
        private GameStageRecord GetStageRecord( int stageIndex )
        {
            if( record != null ){
                GameStageRecord recData;

                int index = record.stageRecords.FindIndex( x => x.stage_index == stageIndex );
                if( index != -1 ){
                    recData = record.stageRecords[ index ];
                }else{
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    recData = new GameStageRecord{ stage_index = stageIndex };
                }
                return recData;
            }
            return null;
        }
        
        /// <summary>
        /// Two-step lookup: the stage by stage_index, then the question by question_index inside
        /// it. A miss at either step logs and falls back to a new object that is not linked into
        /// record, so writes through the returned question are lost. Null comes back only when
        /// record is null.
        /// </summary>
        private GameQuestionRecord GetQuestionRecord( int stageIndex, int questionIndex )
        {
            if( record != null ){
                GameStageRecord stageData = new GameStageRecord();
                GameQuestionRecord recData = new GameQuestionRecord();

                int index = record.stageRecords.FindIndex( x => x.stage_index == stageIndex );
                if( index != -1 ){
                    stageData = record.stageRecords[ index ];
                }else{
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageData = new GameStageRecord{ stage_index = stageIndex };
                }
                
                index = stageData.questionRecords.FindIndex( x => x.question_index == questionIndex );
                if( index != -1 ){
                    recData = stageData.questionRecords[ index ];
                }else{
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    recData = new GameQuestionRecord{ stage_index = stageIndex, question_index = questionIndex };
                }
                return recData;
            }
            return null;
        }
     
        /* Game base data */
        // when game starts
        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel )
        {
            GameRecord r = new GameRecord();

            r.scope = _scope;
            r.t_id = _tId;
            r.t_name = _tName;
            r.isTraining = GameGM.instance.currentGameEngine == GameController.GameEngine.training ? true : false;
            r.start_level = startLevel;
            r.marks = 0;
            
            record = r;
        }

        public void SaveStartGameTime( float gameTime )
        {
            if (record != null){
                // start_datetime comes from TimeTool.CurrentTime, while start_time stores the game
                // time passed in by the caller.
                record.start_datetime = TimeTool.CurrentTime;
                record.start_time = gameTime;
            }
        }
        
        public void CreateStartStageData( int stageIndex, float startTime )
        {
            if (record != null){
                GameStageRecord sRec = new GameStageRecord();

                // end_time stays null and the marks fields stay 0 until CreateEndStageRecord and
                // SaveStageMarks fill them.
                sRec.stage_index = stageIndex;
                sRec.start_time = startTime;
                sRec.end_time = null;
                sRec.marks = 0;
                sRec.marks_cumulative = 0;
                sRec.marks_limit = 0;

                SetStartStageRecord( stageIndex, sRec );
            }
        }

        public void CreateStartQuestionData( int stageIndex, int questionIndex, float startTime )
        {
            if (record != null){
                GameQuestionRecord qRec = new GameQuestionRecord();
                
                qRec.stage_index = stageIndex;
                qRec.question_index = questionIndex;
                qRec.start_time = startTime;
                // end_time stays null until CreateEndQuestionRecord writes it for the same stage
                // and question.
                qRec.end_time = null;

                SetStartQuestionRecord( stageIndex, questionIndex, qRec );
            }
        }

        public void CreateEndStageRecord( int stageIndex, float endTime )
        {
            if (record != null){
               // Writes through whatever GetStageRecord returns, so if the stage was never
               // started, the end time lands on an unstored object.
               GameStageRecord sRec = GetStageRecord( stageIndex );
               sRec.end_time = endTime;
            }            
        }

        public void CreateEndQuestionRecord( int stageIndex, int questionIndex, float endTime )
        {
            if (record != null){
               GameQuestionRecord qRec = GetQuestionRecord( stageIndex, questionIndex );
               qRec.end_time = endTime;
            }            
        }

        // when game ends
        public void SaveEndGameTime( float gameTime, float playTime )
        {
            if (record != null){
                record.end_datetime = TimeTool.CurrentTime;
                record.end_time = gameTime;
                record.play_time = playTime;
            }
        }

        public void SaveEndGameResult( int? star, bool active, int? endLevel = null )
        {
            if (record != null){
                // Leaves a total set by SaveGameMarks as it is and turns a null into 0, so marks
                // is never null after this call.
                if( record.marks == null ){
                    record.marks = 0;
                }
                record.star = star;
                record.active = active;
                record.end_level = endLevel;
            }
        }

        public void SaveStats( List<GameStatisticRecord> _stats )
        {
            // Has no null check on record, so CreateRecord must have run first. The caller's list
            // object itself is stored, so later changes to that list show up in the record.
            record.stats = _stats;
            string str = string.Empty;
            for( int i=0;i<record.stats.Count;i++ ){
                if( i < _stats.Count){
                    str += " " + record.stats[i].type + ":" + _stats[i].value;
                } 
            }
        }
        #endregion
        
        #region ===== Mark Methods ===== 

        public void SaveGameMarks( int totalMarks ){
            if (record != null)
            {
                record.marks = totalMarks;
            }
        }

        public void SaveStageMarks( int stageIndex, int marks, int totalMarks, int marksLimit )
        {
            if (record != null)
            {
                // marks is this stage's own score, and totalMarks is the running total, stored as
                // marks_cumulative.
                GameStageRecord sRec = GetStageRecord( stageIndex );
                sRec.marks = marks;
                sRec.marks_cumulative = totalMarks;
                sRec.marks_limit = marksLimit; 
            }
        }
        
        public void SaveQuestionMarks( int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit )
        {
            if (record != null){
               GameQuestionRecord qRec = GetQuestionRecord( stageIndex, questionIndex );
               qRec.marks = marks;
               qRec.marks_cumulative = totalMarks;
               qRec.marks_limit = marksLimit;
            }            
        }
        #endregion

        #region ==== Depreciated input save ====
        /// <summary>
        /// Only writes a debug log; nothing is stored in record.
        /// </summary>
        public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, UnityEngine.Vector2 worldPos)
        {
            Debug.Log($"SaveAssortedInput: , _input = {_input}");
        }

        #endregion //outdated
        
        #region ===== Question Data Record =====

        public void SaveStartQuestionInfo( int stageIndex, int questionIndex, ChoiceAttrRecord choiceAttr1, ChoiceAttrRecord choiceAttr2, string lineMode )
        {
            if( record != null ){
                // Meant for a question already created by CreateStartQuestionData. Otherwise the
                // choice attributes and line mode go to an unstored fallback.
                GameQuestionRecord qRec = GetQuestionRecord( stageIndex, questionIndex );
                
                qRec.choice_attr1 = choiceAttr1;
                qRec.choice_attr2 = choiceAttr2;
                qRec.line_mode = lineMode;
            }
        }

        /// <summary>
        /// Always appends, with no check for an existing entry for the same element, so one element
        /// can own several detail records. GetQuestionDetailRecord resolves this by picking the
        /// latest start_time.
        /// </summary>
        private void SetStartQuestionDetailRecord( int stageIndex, int questionIndex, GameQuestionDetailRecord dRec )
        {
            GameQuestionRecord qRec = GetQuestionRecord( stageIndex, questionIndex );
            List<GameQuestionDetailRecord> list = qRec.questionDetailRecords;
            list.Add( dRec );
        }
        
        public void CreateStartQuestionDetailRecord( int stageIndex, int questionIndex, float startTime, string elementType, string elementID, int lineID, ItemAttrRecord itemAttr, float posX, bool? isChanged = false )
        {
            if( record != null ){
                GameQuestionDetailRecord dRec = new GameQuestionDetailRecord();
                
                dRec.stage_index = stageIndex;
                dRec.question_index = questionIndex;
                dRec.start_time = startTime;
                dRec.element_type = elementType;
                dRec.element_index = elementID;
                dRec.line_index = lineID;
                dRec.pos_x = posX;
                // Detail marks start as null, unlike stage marks, which start at 0, and stay null
                // until SaveQuestionDetailMarks sets them.
                dRec.marks = null;
                dRec.marks_cumulative = null;
                dRec.marks_limit = null;
                dRec.item_attr = itemAttr;
                dRec.is_changed = isChanged;

                SetStartQuestionDetailRecord( stageIndex, questionIndex, dRec );
            }
        }
        
        private GameQuestionDetailRecord GetQuestionDetailRecord( int stageIndex, int questionIndex, string elementID, string elementType )
        {
            if( record != null ){
                GameStageRecord stageData = new GameStageRecord();
                GameQuestionRecord qData = new GameQuestionRecord();
                GameQuestionDetailRecord recData = new GameQuestionDetailRecord();

                int index = record.stageRecords.FindIndex( x => x.stage_index == stageIndex );
                if( index != -1 ){
                    stageData = record.stageRecords[ index ];
                }else{
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageData = new GameStageRecord{ stage_index = stageIndex };
                }
                
                index = stageData.questionRecords.FindIndex( x => x.question_index == questionIndex );
                if( index != -1 ){
                    qData = stageData.questionRecords[ index ];
                }else{
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    qData = new GameQuestionRecord{ stage_index = stageIndex, question_index = questionIndex };
                }
                
                // An entry must match both element_index and element_type to count.
                List<GameQuestionDetailRecord> dRecList = qData.questionDetailRecords.FindAll( x => x.element_index == elementID && x.element_type == elementType );
                if( dRecList.Count > 0 ){
                    // Keeps the entry with the greatest start_time, so start times 1.5, 3.0 and
                    // 2.0 give the 3.0 entry. Because the test is strict, a tie keeps the earlier
                    // list entry. A comparison with a null start_time on either side is false, so
                    // a null first entry is never replaced and a later null entry is never chosen.
                    for( int i=0; i < dRecList.Count; i++){
                        if( i == 0 ){
                            recData = dRecList[ i ];
                        }else{
                            if( dRecList[ i ].start_time > recData.start_time ){
                                recData = dRecList[ i ];
                            }
                        }
                    }    
                }else{
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    // This fallback leaves element_type unset and is not added to the question, so
                    // the caller's write to it is not kept.
                    recData = new GameQuestionDetailRecord{ stage_index = stageIndex, question_index = questionIndex, element_index = elementID };
                }
            
                return recData;
            }
            return null;
        }
        
        public void SaveQuestionDetailChange( int stageIndex, int questionIndex, string elementID, string elementType, bool? isChanged  )
        {
            if (record != null){
               GameQuestionDetailRecord dRec = GetQuestionDetailRecord( stageIndex, questionIndex, elementID, elementType );
               dRec.is_changed = isChanged;
            }
        }
    
        public void CreateEndQuestionDetailRecord( int stageIndex, int questionIndex, string elementID, string elementType, float endTime, bool? isCorrect )
        {
            if (record != null){
               GameQuestionDetailRecord dRec = GetQuestionDetailRecord( stageIndex, questionIndex, elementID, elementType );
               dRec.end_time = endTime;
               dRec.is_correct = isCorrect;
            }
        }
        #endregion
        
        #region ===== Input Data Record =====
        
        /// <summary>
        /// Appends one "click" input holding a single touch sample. Returns its position in
        /// inputRecords, or -1 when there is no record.
        /// </summary>
        public int CreateInputRecord( int stageIndex, int questionIndex, float response, float reaction, float time, UnityEngine.Vector2 pos  )
        {
            if (record != null){
                GameInputRecord iRec = new GameInputRecord();
            
                iRec.stage_index = stageIndex;
                iRec.question_index = questionIndex;
                iRec.response_time = response;
                iRec.reaction_time = reaction;
                iRec.action = "click";

                TouchRecord newTouch = new TouchRecord();
                newTouch.t = time;
                // Converts the Unity Vector2 into ELLEVO's Vector2 type used by the touch record.
                newTouch.p = new ELLEVO.Vector2(pos.x, pos.y);

                iRec.action_detail.Add( newTouch );

                record.inputRecords.Add( iRec );
                // After Add the new entry sits at the last position, e.g. 4 when four inputs
                // existed before. That position stays valid for GetInputRecord only while no
                // earlier entry is removed.
                return record.inputRecords.IndexOf( iRec );
            }
            return - 1;
        }
        
        /// <summary>
        /// Indexes inputRecords directly, so an id of -1 or one past the end makes the list indexer
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        private GameInputRecord GetInputRecord( int inputRecID )
        {
            if( record != null ){
                GameInputRecord inputData = new GameInputRecord();
                inputData = record.inputRecords[ inputRecID ];
                return inputData;
            }
            return null;
        }
                    
        public void SaveQuestionDetailMarks( int stageIndex, int questionIndex, string elementID, string elementType, int marks, int totalMarks, int marksLimit )
        {
            if( record != null ){
               // Marks go to the detail entry with the latest start_time for this element and
               // type.
               GameQuestionDetailRecord dRec = GetQuestionDetailRecord( stageIndex, questionIndex, elementID, elementType );
               dRec.marks = marks;
               dRec.marks_cumulative = totalMarks;
               dRec.marks_limit = marksLimit;
            }            
        }
        #endregion
    }

    #region ===== Data Records =====

    /// <summary>
    /// Both lists are created in the constructor, so a new record can be searched and appended to
    /// without null checks.
    /// </summary>
    public class GameRecord : TrainingGameRecord
    {
        public GameRecord()
        {
            stageRecords = new List<GameStageRecord>();
            inputRecords = new List<GameInputRecord>();
        }

        public List<GameStageRecord> stageRecords { get; set; }
        public List<GameInputRecord> inputRecords { get; set; }
    }

    
    /// <summary>
    /// questionRecords is created empty here so the question lookups can run FindIndex on any new
    /// stage.
    /// </summary>
    public class GameStageRecord : GameStageRecordBase
    {
        public GameStageRecord()
        {
            questionRecords = new List<GameQuestionRecord>();
        }
        
        public List<GameQuestionRecord> questionRecords{ get; set; }
    }

    /// <summary>
    /// questionDetailRecords is created empty so detail records can be appended and searched
    /// straight away.
    /// </summary>
    public class GameQuestionRecord : GameQuestionRecordBase
    {
        public GameQuestionRecord()
        {
            questionDetailRecords = new List<GameQuestionDetailRecord>();
        }
        
        public ChoiceAttrRecord choice_attr1 { get; set; }
        public ChoiceAttrRecord choice_attr2 { get; set; }
        public string line_mode { get; set; }

        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }
    }

    public class ChoiceAttrRecord
    {
        public ChoiceAttrRecord()
        {
        
        }
        
        public int? choice_index { get; set; }
        public int? color_index { get; set; }
        public string shape { get; set; }
    }
    
    /// <summary>
    /// Fields are nullable, so values not yet recorded stay null rather than 0.
    /// </summary>
    public class GameQuestionDetailRecord : GameQuestionDetailRecordBase
    {
        public GameQuestionDetailRecord()
        {
            
        }

        public float? start_time { get; set; }
        public float? end_time { get; set; }
        public string element_type{ get; set; }
        public string element_index { get; set; }
        public int? line_index { get; set; }
        public ItemAttrRecord item_attr { get; set; }
        public float? pos_x { get; set; }
        public bool? is_changed { get; set; }
        public bool? is_correct { get; set; }
        public int? marks { get; set; }
        public int? marks_limit { get; set; }
        public int? marks_cumulative { get; set; }
    }

    public class ItemAttrRecord
    {
        public ItemAttrRecord()
        {
        
        }
        
        public int? item_index { get; set; }
        public int? line_index { get; set; }
        public int? color_index { get; set; }
        public string shape { get; set; }
    }
    
    public class GameInputRecord : GameInputRecordBase
    {
        public GameInputRecord()
        {
            action_detail = new List<TouchRecord>();
        }

        public float? response_time { get; set; }
        public float? reaction_time { get; set; }
        public string action { get; set; }
        public List<TouchRecord> action_detail { get; set; }
    }
    #endregion

    public class QuestionData{
        
        public int grid_row;
        public int grid_column;
        public List<GameQuestionDetailRecord> detail_datas;

        public QuestionData()
        {
            detail_datas = new List<GameQuestionDetailRecord>();
        }
    }
}
