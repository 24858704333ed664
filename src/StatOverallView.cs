/*
 * Draws the overall stats: a six-sided graph with fill bars, an optional comparison hexagon, and a
 * row of pointers that slide to past-record values chosen with a slider. SetInformation stores
 * target scales and labels, then ScaleAnimation grows the bars and the main hexagon over 50
 * frames. The switch button starts or stops the comparison hexagon's own 50-frame animation.
 * SetPointsOfPreviousTraining stores a table of past values; the slider snaps to quarter steps to
 * pick a row, and Update eases each pointer toward its target every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StatOverallView : MonoBehaviour
{
    public UnityEngine.UI.Extensions.UIPolygon hexGraph;
    public UnityEngine.UI.Extensions.UIPolygon compareHexGraph;
    public Image[] fillBar;
    public Text[] mviText;
    public Text[] mviGrade;

    public SwitchButton switchButton;

    Color hexColor = PublicColor.HexColor;
    Color compareHexColor = PublicColor.CompareHexColor;

    public Slider pastRecord;
    public Text pastText;
    int pastIndex;

    float[,] targetPoints;
    public RectTransform[] points;
    float[] pointersTargets;
    Vector2[] velocity;

    string[] dayText;

    float[] targetScale;
    float[] compareTargetScale;

    private Coroutine coCompareAnimation;
    private Coroutine coScaleAnimation;

    private void Awake()
    {
        pastRecord.onValueChanged.AddListener(OnSliderValueChange);
    }

    public void Init()
    {
        // Until Init runs, the switch button has no handler.
        switchButton.Init(OnSwitch);
    }

    void OnSwitch(bool isOn)
    {
        // Any running comparison animation is stopped first, so repeated presses restart it from
        // zero instead of running two at once.
        TurnOffCompare();

        if (isOn)
        {
            coCompareAnimation = StartCoroutine(CompareAnimation());
        }

        SoundManager.instance.PlayNormalButtonClick();
    }

    public void SetInformation(float[] scale_to, float[] scale_to_compare, string[] mvi_string, string[] grade_string)
    {
        targetScale = scale_to;
        compareTargetScale = scale_to_compare;

        // Loops over mviText, so mvi_string, grade_string and mviGrade need at least as many
        // entries.
        for (int i = 0; i < mviText.Length; i++)
        {
            mviText[i].text = mvi_string[i];
            mviGrade[i].text = grade_string[i];
        }
    }

    public void ScaleAnimation()
    {
        // A running scale animation is stopped so a new call restarts from zero.
        if (coScaleAnimation != null)
        {
            StopCoroutine(coScaleAnimation);
            coScaleAnimation = null;
        }

        coScaleAnimation = StartCoroutine(_ScaleAnimation());
    }

    private System.Collections.IEnumerator _ScaleAnimation()
    {
        // Pointers snap to the origin when the animation starts, and Update then eases them back
        // toward their targets.
        for (int i = 0; i < points.Length; i++)
        {
            points[i].anchoredPosition = new Vector2(0, 0);
        }

        List<float> temp_point_part = new List<float>();

        // Entry 0 drives only fillBar[0]; each later entry j drives a bar and hexagon vertex j -
        // 1, so seven scales cover six vertices.
        for (int i = 0; i < targetScale.Length; i++)
        {
            temp_point_part.Add(targetScale[i] * 0.02f);
        }

        for (int i = 1; i <= 50; i++)
        {
            hexGraph.enabled = false;

            for (int j = 0; j < temp_point_part.Count; j++)
            {
                fillBar[j].fillAmount = temp_point_part[j] * i;
                if (j > 0)
                    hexGraph.VerticesDistances[j - 1] = 0.1f + temp_point_part[j] * i * 0.9f;
            }

            hexGraph.DrawPolygon(6, hexGraph.VerticesDistances);
            hexGraph.color = hexColor;
            hexGraph.enabled = true;
            // Raycasts are turned off so the graph does not catch clicks meant for controls
            // beneath it.
            hexGraph.raycastTarget = false;

            yield return null;
        }

        for (int i = 0; i < temp_point_part.Count; i++)
        {
            fillBar[i].fillAmount = targetScale[i];
            if (i > 0)
                hexGraph.VerticesDistances[i - 1] = 0.1f + targetScale[i] * 0.9f;
        }

        hexGraph.enabled = false;
        hexGraph.DrawPolygon(6, hexGraph.VerticesDistances);
        hexGraph.enabled = true;

        yield return null;

        // Clearing the handle after one more frame tells ScaleAnimation that nothing is running.
        coScaleAnimation = null;
    }

    public void TurnOffCompare()
    {
        if (coCompareAnimation != null)
        {
            StopCoroutine(coCompareAnimation);
            coCompareAnimation = null;
        }

        // Hides the comparison hexagon whether or not its animation finished.
        compareHexGraph.enabled = false;
    }

    /// <summary>
    /// Uses the same vertex formula as the main graph, without fill bars, and entry 0 is skipped.
    /// </summary>
    private System.Collections.IEnumerator CompareAnimation()
    {
        List<float> temp_point_part = new List<float>();

        for (int i = 0; i < compareTargetScale.Length; i++)
        {
            temp_point_part.Add(compareTargetScale[i] * 0.02f);
        }

        for (int i = 1; i <= 50; i++)
        {
            compareHexGraph.enabled = false;

            for (int j = 0; j < temp_point_part.Count; j++)
            {
                if (j > 0)
                    compareHexGraph.VerticesDistances[j - 1] = 0.1f + temp_point_part[j] * i * 0.9f;
            }

            compareHexGraph.DrawPolygon(6, compareHexGraph.VerticesDistances);
            compareHexGraph.color = compareHexColor;
            compareHexGraph.enabled = true;
            compareHexGraph.raycastTarget = false;

            yield return null;
        }

        for (int i = 0; i < temp_point_part.Count; i++)
        {
            if (i > 0)
                compareHexGraph.VerticesDistances[i - 1] = 0.1f + compareTargetScale[i] * 0.9f;
        }

        compareHexGraph.enabled = false;
        compareHexGraph.DrawPolygon(6, compareHexGraph.VerticesDistances);
        compareHexGraph.enabled = true;

        yield return null;

        coCompareAnimation = null;
    }

    public void SetPointsOfPreviousTraining(float[,] temp_points)
    {
        // Five labels, one for each slider position from 0 to 4.
        dayText = new string[] { "7天前", "1個月前", "3個月前", "6個月前", "1年前" };
        targetPoints = temp_points;

        // Seven pointers start at row 0, so temp_points needs a row for each label and at least
        // seven columns.
        pointersTargets = new float[7];
        for (int i = 0; i < pointersTargets.Length; i++)
        {
            pointersTargets[i] = targetPoints[0, i];
        }
    }

    private void OnSliderValueChange(float value)
    {
        // Snaps to the nearest quarter: 0.3 gives floor(0.425 × 4) = 1, so value 0.25 and row 1,
        // while 0.9 and 1 both give row 4. Setting pastRecord.value can re-enter this handler, but
        // the snapped value maps to the same row.
        float _temp_length = value + 0.125f;
        int _value = Mathf.FloorToInt(_temp_length * 4);

        pastRecord.value = 0.25f * _value;

        pastIndex = _value;

        for (int i = 0; i < pointersTargets.Length; i++)
        {
            pointersTargets[i] = targetPoints[pastIndex, i];
        }

        pastText.text = dayText[pastIndex];
    }

    void Update()
    {
        if (pointersTargets != null)
        {
            // Velocities are reallocated only when missing or too short, so easing carries over
            // between frames.
            if (velocity == null || velocity.Length < pointersTargets.Length)
            {
                velocity = new Vector2[pointersTargets.Length];
                for (int i = 0; i < velocity.Length; i++)
                {
                    velocity[i] = Vector2.zero;
                }
            }

            for (int i = 0; i < pointersTargets.Length; i++)
            {
                // Pivot at bottom center, so each pointer's x marks its value.
                points[i].pivot = new Vector2(0.5f, 0);
                // Target x is the value times the parent's width, so 0.5 lands mid-width.
                // SmoothDamp uses 0.3 s smoothing, a maximum speed of 10 and a fixed deltaTime of
                // 0.5, which limits movement to 5 units per frame.
                points[i].anchoredPosition = Vector2.SmoothDamp(points[i].anchoredPosition, Vector2.right * pointersTargets[i] * points[i].transform.parent.GetComponent<RectTransform>().rect.size.x, ref velocity[i], 0.3f, 10f, 0.5f);
            }
        }
    }
}
