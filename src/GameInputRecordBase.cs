/*
 * Base for per-input records, holding nullable stage and question indexes.
 */
using UnityEngine;

public class GameInputRecordBase
{
    public int? stage_index { get; set; }
    public int? question_index { get; set; }    
}
