using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Paged horizontal scroll view. Pages sit side by side in the container, one container width
/// apart, and the container moves so that one page shows. A drag is only reported through
/// on_drag; the owner moves the pages with DragPage when it allows the drag, and the view snaps to
/// the nearest page when the drag ends, reporting the page through on_update_string.
/// </summary>
public class ScrollSnapRect : MonoBehaviour, IDragHandler, IEndDragHandler
{
    [System.Serializable]
    public class OnScrollDragEvent : UnityEvent<PointerEventData> { }

    [System.Serializable]
    public class OnPageChangeEvent : UnityEvent<int> { }

    /// <summary>
    /// Page shown after setup; set it before SetupScrollSnapRect.
    /// </summary>
    public int startingPage = 0;

    [SerializeField] RectTransform container;

    public OnScrollDragEvent on_drag;
    public OnPageChangeEvent on_update_string;

    int pageCount;
    int currentPage;
    float pageWidth;

    /// <summary>
    /// Replaces both events, so listeners must be added after this call.
    /// </summary>
    public void Init()
    {
        on_drag = new OnScrollDragEvent();
        on_update_string = new OnPageChangeEvent();
    }

    /// <summary>
    /// Uses the pages already in the container.
    /// </summary>
    public void SetupScrollSnapRect()
    {
        List<Transform> pages = new List<Transform>();
        for (int i = 0; i < container.childCount; i++)
        {
            pages.Add(container.GetChild(i));
        }
        LayoutPages(pages);
    }

    /// <summary>
    /// Replaces the container's pages with one copy of each prefab, in order.
    /// </summary>
    public void SetupScrollSnapRect(GameObject[] pagePrefabs)
    {
        for (int i = container.childCount - 1; i >= 0; i--)
        {
            Destroy(container.GetChild(i).gameObject);
        }

        List<Transform> pages = new List<Transform>();
        for (int i = 0; i < pagePrefabs.Length; i++)
        {
            GameObject page = Instantiate(pagePrefabs[i], container, false);
            pages.Add(page.transform);
        }
        LayoutPages(pages);
    }

    void LayoutPages(List<Transform> pages)
    {
        pageWidth = container.rect.width;
        pageCount = pages.Count;
        for (int i = 0; i < pages.Count; i++)
        {
            pages[i].localPosition = new Vector3(i * pageWidth, 0, 0);
        }
        SetPage(Mathf.Clamp(startingPage, 0, Mathf.Max(pageCount - 1, 0)));
    }

    void SetPage(int page)
    {
        currentPage = page;
        container.anchoredPosition = new Vector2(-page * pageWidth, container.anchoredPosition.y);
        // With no pages there is no page text to show.
        if (pageCount > 0 && on_update_string != null)
        {
            on_update_string.Invoke(currentPage);
        }
    }

    /// <summary>
    /// Moves the pages with the pointer; called by the owner for a drag it allows.
    /// </summary>
    public void DragPage(PointerEventData data)
    {
        container.anchoredPosition = new Vector2(container.anchoredPosition.x + data.delta.x, container.anchoredPosition.y);
    }

    public void OnDrag(PointerEventData data)
    {
        if (on_drag != null)
        {
            on_drag.Invoke(data);
        }
    }

    /// <summary>
    /// Snaps to the page nearest the container's position.
    /// </summary>
    public void OnEndDrag(PointerEventData data)
    {
        int page = pageWidth > 0 ? Mathf.RoundToInt(-container.anchoredPosition.x / pageWidth) : currentPage;
        SetPage(Mathf.Clamp(page, 0, Mathf.Max(pageCount - 1, 0)));
    }
}
