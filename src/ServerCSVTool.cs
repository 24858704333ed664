/*
 * Logs a CSV built from a fresh GameData: one row per training info, its name followed by
 * GameLocalData.GetExcellent values for indices 1 through 30.
 */
using UnityEngine;

public class ServerCSVTool : MonoBehaviour
{

    public void LogGameCSV()
    {
        GameData data = new GameData();
        string csvStr = string.Empty;
        for (int i = 0; i < data.training_infos.Length; ++i)
        {
            csvStr = csvStr + data.training_infos[i].name + ",";
            for (int j = 1; j < 31; j++)
            {
                float exc = GameLocalData.GetExcellent(data.training_infos[i].name, j);
                csvStr += exc.ToString();

                // Commas separate the values; the 30th ends the row.
                if (j != 30)
                    csvStr += ",";
                else
                    csvStr += "\n";
            }
        }
        Debug.Log(csvStr);
    }
}
