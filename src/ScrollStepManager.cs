/*
 * Pages a horizontal ScrollRect one item at a time. Init spawns the pages, each scroll change
 * turns the position into a fractional page index, and pages near that index are shown while the
 * rest are hidden. When a drag ends, a target page is picked from the release direction and
 * LateUpdate eases toward it. JumpPage and ForceJumpPage set the target from code.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollStepManager : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    private bool isDrag = false;
    /// <summary>
    /// Only Init clears this, so LateUpdate never snaps before the first drag.
    /// </summary>
    private bool isDraged = false;
    public ScrollRect scrollRect;
    private bool isLeaping = false;
    public RectTransform content;
    public Transform[] childs;
    private CanvasGroup[] canvasGroups;
    public GameObject prefab;
    private Action<float> onValueChange;
    private Action<int, int> onPageActive;

    /// <summary>
    /// Both are -1 until set; index is fractional between pages, e.g. 1.5 halfway between pages 1
    /// and 2.
    /// </summary>
    private float index = -1;
    private float targetIndex = -1;

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
        scrollRect.onValueChanged.AddListener(OnValueChange);
    }

    public void Init(int length, Action<float> onValueChange, Action<int, int> onPageActive)
    {
        this.onValueChange = onValueChange;
        this.onPageActive = onPageActive;
        this.childs = new Transform[length];
        this.canvasGroups = new CanvasGroup[length];

        for (int i = 0; i < length; i++)
        {
            GameObject instance = GameObject.Instantiate(prefab);
            instance.transform.SetParent(this.content, false);
            this.childs[i] = instance.transform;
            this.canvasGroups[i] = instance.GetComponent<CanvasGroup>();
            this.canvasGroups[i].alpha = 0f;
        }

        isDrag = false;
        isDraged = false;
        isLeaping = false;
    }

    void LateUpdate()
    {
        if (childs.Length > 0 && index != -1f && targetIndex != -1f)
        {
            if (!isLeaping && !isDrag && isDraged)
            {
                if (index != targetIndex)
                {
                    isLeaping = true;
                }
            }

            if (isLeaping)
            {
                // Each frame covers a deltaTime*5 share of the remaining gap; at 60 fps that is
                // about 0.083, so going from 1 to 2 first lands near 1.083. Setting the position
                // makes OnValueChange refresh index, so the next frame starts from there until the
                // gap falls under 0.0001.
                float curValue = Mathf.Lerp(index, targetIndex, Time.deltaTime * 5f);
                scrollRect.horizontalNormalizedPosition = curValue / (childs.Length - 1);

                if (Mathf.Abs(index - targetIndex) < 0.0001f)
                {
                    scrollRect.horizontalNormalizedPosition = targetIndex / (childs.Length - 1);
                    isLeaping = false;
                }
            }
        }
    }

    private void OnValueChange(Vector2 vector)
    {
        if (childs.Length > 0)
        {
            UpdateIndex(vector);

            if (onValueChange != null)
            {
                onValueChange(index);
            }
        }
    }

    private void UpdateIndex(Vector2 vector)
    {
        index = (childs.Length - 1) * vector.x;
        if (index < 0)
        {
            index = 0;
        }
        else if (index > childs.Length)
        {
            index = childs.Length;
        }

        // Pages strictly within 0.9 of index become visible: at 1.5 that is pages 1 and 2, and at
        // 2.0 only page 2.
        float ceil = index - 0.9f;
        float floor = index + 0.9f;

        int currentIndex = 0;
        // currentIndex is the first page that was fully visible before this update, and it is
        // passed with each newly shown page to onPageActive.
        for (int i = 0; i < childs.Length; i++)
        {
            if (canvasGroups[i].alpha == 1f)
            {
                currentIndex = i;
                break;
            }
        }

        for (int i = 0; i < childs.Length; i++)
        {
            if (i > ceil && i < floor)
            {
                if (canvasGroups[i].alpha != 1f)
                {
                    canvasGroups[i].alpha = 1f;

                    if (onPageActive != null)
                    {
                        onPageActive(currentIndex, i);
                    }
                }
            }
            else
            {
                if (canvasGroups[i].alpha != 0f)
                {
                    canvasGroups[i].alpha = 0f;
                }
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {

    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (isLeaping)
        {
            isLeaping = false;
        }

        isDraged = true;
        isDrag = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isDrag = false;

        // A positive delta is a rightward drag, which heads to the lower page: index 2.3 gives
        // Round(1.8) = 2, a leftward release gives Round(2.8) = 3, and a still release gives 2.
        if (eventData.delta.x > 0.001f)
        {
            if (index - 1 < 0)
            {
                targetIndex = 0;
            }
            else
            {
                targetIndex = Mathf.Round(index - 0.5f);
            }
        }
        else if (eventData.delta.x < -0.001f)
        {
            if (index + 1 > childs.Length - 1)
            {
                targetIndex = childs.Length - 1;
            }
            else
            {
                targetIndex = Mathf.Round(index + 0.5f);
            }
        }
        else
        {
            targetIndex = Mathf.Round(index);
        }
    }

    public void JumpPage(int pageNum)
    {
        if (scrollRect.enabled)
        {
            // Setting the leap flag here bypasses the drag checks in LateUpdate, so this works
            // even before any drag.
            targetIndex = pageNum;
            isLeaping = true;
        }
    }

    public void ForceJumpPage(int pageNum)
    {
        if (scrollRect.enabled)
        {
            index = targetIndex = pageNum;
            scrollRect.horizontalNormalizedPosition = pageNum / (float)(childs.Length - 1);
            UpdateIndex(scrollRect.normalizedPosition);
        }
    }

    public void EnableScrollRect()
    {
        this.scrollRect.enabled = true;
    }

    public void DisableScrollRect()
    {
        // Snaps to the nearest whole page before the scroll rect is disabled.
        index = targetIndex = Mathf.RoundToInt(scrollRect.horizontalNormalizedPosition * (childs.Length - 1));
        scrollRect.horizontalNormalizedPosition = index / (childs.Length - 1);
        this.scrollRect.enabled = false;
    }

    public int GetIndex()
    {
        return Mathf.RoundToInt(index);
    }
}
