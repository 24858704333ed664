/*
 * Stacks each variable field below the name field in 30-unit local steps when the row starts,
 * placing field i at -30 × (i + 1).
 */
using UnityEngine;
using UnityEngine.UI;

public class DataRow : MonoBehaviour {

    //---UI---
    public InputField variable_name;
    public InputField[] variables;

    //---Temp---
    Vector3 temp_position;

    public void LineUp()
    {
        for (int i = 0; i < variables.Length; i++)
        {
            variables[i].transform.localPosition = variable_name.transform.localPosition + new Vector3(0, -30, 0)*(i+1);
        }
    }
	void Start()
    {
        LineUp();
    }
}
