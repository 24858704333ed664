/*
 * Looks up formula parameters, as strings or doubles, from a fixed two-level table keyed by
 * formula type and then by parameter name. Keys are lower-cased before lookup, so callers may pass
 * any case. The one-argument overloads use the type saved by setFormulaType, which must be called
 * first; an unknown type or parameter throws KeyNotFoundException.
 */
using UnityEngine;
using ELLEVO;
using System.Collections.Generic;

public class GameFormula : MonoBehaviour
{
    public static Dictionary<string, Dictionary<string, string>> TrainingFomulas = new Dictionary<string, Dictionary<string, string>>() {
			{ "score",  new Dictionary<string,string>(){ 
					{ "v1",  "10" }, 
			{ "v2",  "20" }
				}}, {
			"level",  new Dictionary<string,string>(){
					{ "a1",  "1" }, 
			{ "b2",  "2" }  
				 }
			}

		};

    /// <summary>
    /// Stored lower-cased; null until setFormulaType runs, so the one-argument lookups fail before
    /// then.
    /// </summary>
    public static string FormulaType;

    public static string GetParam(string formulaType, string param)
    {
        return TrainingFomulas[formulaType.ToLower()][param.ToLower()];
    }

    public static double GetParamValue(string formulaType, string param)
    {
        return System.Convert.ToDouble(TrainingFomulas[formulaType.ToLower()][param.ToLower()]);
    }

    public static void setFormulaType(string formulaType)
    {
        FormulaType = formulaType.ToLower();
    }

    public static string GetParam(string param)
    {
        return TrainingFomulas[FormulaType][param.ToLower()];
    }

    public static double GetParamValue(string param)
    {
        return System.Convert.ToDouble(TrainingFomulas[FormulaType][param.ToLower()]);
    }

}
