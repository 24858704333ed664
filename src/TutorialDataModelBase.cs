/*
 * A generic singleton base for a game's tutorial data: Awake stores the instance as the subclass
 * type T. It holds the level lists, titles, progress, quick-recap prefabs and strings, and hint
 * prefabs. LoadDatas copies dictionary entries into fields named like the keys. gameChineseName
 * only exposes _gameChineseName, which a subclass or LoadDatas, using that exact key, must set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialDataModelBase<T> : MonoBehaviour where T : TutorialDataModelBase<T>
{
    public static T instance { get; set; }

    /// <summary>
    /// 不能改變數值 只能查看
    /// </summary>
    [Header("Assign by scripts")]
    public int[] totalList;
    public int[] tutLevelList;
    public string[] tutorialTitles;
    public List<int> tutorialProgress;

    public GameObject[] quickRecapPrefab;
    protected string[] quickRecapString;
    public RectTransform[] tutorialHintsPrefabArray;

    protected string _gameChineseName;
    public string gameChineseName
    {
        get { return _gameChineseName; }
    }

    protected LocalGameInfo gameSettings;

    #region Unity函式
    void Awake()
    {
        instance = (T)this;
    }
    #endregion

    #region 功能函式

    /// <summary>
    /// Follows the same rules as the data model's LoadDatas. A List&lt;int&gt; or array value must
    /// already have the field's exact type, because such values cannot be converted and would throw
    /// InvalidCastException.
    /// </summary>
    public void LoadDatas(Dictionary<string, object> datas)
    {
        if (datas != null && datas.Count > 0)
        {
            foreach (KeyValuePair<string, object> element in datas)
            {
                if (element.Value != null)
                {
                    System.Reflection.FieldInfo fieldInfo = instance.GetType().GetField(element.Key, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public
| System.Reflection.BindingFlags.Instance);
                    if (fieldInfo != null)
                        fieldInfo.SetValue(instance, System.Convert.ChangeType(element.Value, fieldInfo.FieldType));
                }
            }
        }
    }
    #endregion
}
