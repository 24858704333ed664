/*
 * Controls a tutorial window with header texts, two optional action buttons and a scrollable list
 * of goal entries. Opening and closing go through Animator triggers, and the animation callbacks
 * do the showing and hiding. OnStartInAnim activates the window and OnAfterInAnim raises
 * onAfterWindowIn. OnAfterCloseAnim deactivates the window and raises onAfterWindowOut. Init must
 * run before anything subscribes to those events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TutorialWindowView : MonoBehaviour
{
    [SerializeField] private GameObject _windowView;
    [Space(15)]
    [SerializeField] Animator anim;
    [SerializeField] private Text subtitleTxt;
    [SerializeField] private Text progressTxt;
    [SerializeField] private GameObject leftBtnParent;
    [SerializeField] private GameObject rightBtnParent;
    [SerializeField] private Button leftBtn;
    [SerializeField] private Button rightBtn;
    [SerializeField] private Text leftBtnTxt;
    [SerializeField] private Text rightBtnTxt;
    [SerializeField] private GameObject goalContent;
    [SerializeField] private Transform _layoutGroupParent;

    public GameCommonUI.OnBasicAnimEndEvent onAfterWindowIn;
    public GameCommonUI.OnBasicAnimEndEvent onAfterWindowOut;

    public GameObject windowView { get { return _windowView; } }
    public Transform layoutGroupParent { get { return _layoutGroupParent; } }

    void Start()
    {
    }

    public void Init()
    {
        onAfterWindowIn = new GameCommonUI.OnBasicAnimEndEvent();
        onAfterWindowOut = new GameCommonUI.OnBasicAnimEndEvent();
    }

    public void ActiveWindow(bool active) 
    {
        _windowView.SetActive(active);
    }

    public void CloseWindow()
    {
        anim.SetTrigger("out");
    }

    public void OpenWindow()
    {
        anim.SetTrigger("in");
    }

    /// <summary>
    /// Each text field is optional; a missing one is skipped.
    /// </summary>
    public void SetHeaderDescription(string subtitle, string progress)
    {
        if(subtitleTxt != null)
        {
            subtitleTxt.text = subtitle;
        }
        if(progressTxt != null)
        {
            progressTxt.text = progress;
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the child count does not shrink while this
    /// loop runs.
    /// </summary>
    public void ClearGoalContent()
    {
        for (int i = _layoutGroupParent.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(_layoutGroupParent.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Sums the preferred heights of the entries before targetObjectChildIndex, subtracts half the
    /// viewport height, adds half the last counted entry's height and clamps the result to the
    /// scrollable range. Example: a 300-high viewport, three 100-high entries and index 3 give 300
    /// - 150 + 50 = 200; with 800-high content the range is 500, so the content moves up to 200.
    /// Content shorter than the viewport yields 0.
    /// </summary>
    public void ResetScrollBar(int targetObjectChildIndex)
    {
        float referenceHeight = goalContent.GetComponent<RectTransform>().rect.height;

        float currentPositionY = 0f;
        float btnHeight = 0f;
        for (int i = 0; i < targetObjectChildIndex && i < _layoutGroupParent.childCount; i++)
        {
            var element = _layoutGroupParent.GetChild(i).GetComponent<LayoutElement>();
            // Entries without a LayoutElement add no height.
            if (element != null)
            {
                currentPositionY += element.preferredHeight;
                btnHeight = element.preferredHeight;
            }
        }

        currentPositionY = currentPositionY - (referenceHeight / 2) + btnHeight /2;

        float scrollLength = _layoutGroupParent.GetComponent<RectTransform>().sizeDelta.y - referenceHeight;
        scrollLength = Mathf.Clamp(scrollLength, 0, _layoutGroupParent.GetComponent<RectTransform>().sizeDelta.y - referenceHeight);
        currentPositionY = Mathf.Clamp(currentPositionY, 0, Mathf.Min(currentPositionY, scrollLength));

        _layoutGroupParent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, currentPositionY);
    }

    /// <summary>
    /// Hides both buttons; each Setup call shows its button again.
    /// </summary>
    public void ResetBtns()
    {
        leftBtnParent.SetActive(false);
        rightBtnParent.SetActive(false);
    }

    /// <summary>
    /// Replaces any earlier click handler, so only the latest action runs.
    /// </summary>
    public void LeftBtnSetup(string leftString, UnityAction leftAction)
    {
        leftBtnTxt.text = leftString;
        leftBtn.onClick.RemoveAllListeners();
        leftBtn.onClick.AddListener(leftAction);
        leftBtnParent.SetActive(true);
    }

    public void RightBtnSetup(string rightString, UnityAction rightAction)
    {
        rightBtnTxt.text = rightString;
        rightBtn.onClick.RemoveAllListeners();
        rightBtn.onClick.AddListener(rightAction);
        rightBtnParent.SetActive(true);
    }

    public void OnAfterCloseAnim()
    {
        if (_windowView.activeSelf) { ActiveWindow(false); };
        if (onAfterWindowOut != null) { onAfterWindowOut.Invoke(); }
    }

    public void OnStartInAnim()
    {
        if (!_windowView.activeSelf) { ActiveWindow(true); }
    }

    public void OnAfterInAnim()
    {
        if (onAfterWindowIn != null) { onAfterWindowIn.Invoke(); }
    }
}
