/*
 * Drives the background layer of the game view: it parents supplied background pieces into the
 * scene, scrolls a stack of stationary objects vertically to show floor changes, shows hint text,
 * and fires Animator triggers and fireworks. Init must run first, since it caches the animators,
 * zeroes the scroll position and fills the hint strings. targetPosition is shared state:
 * SetTargetFloor and the two coroutines change it, and Update and the coroutines both ease
 * stationaryObjects toward it. One floor step is 200 × 4.77836 = 955.672 local units.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace f003_pietmondrianmansion
{
//     Canvas
//      ⋮ BackgroundViewPresenter
//      ⋮ 
//      ⋮╔═BGCanvas
//      ⋮╚═GamePanel
// 　　　　↘GameScene
public class BackgroundViewPresenter : GameViewPresenterBase {

    [SerializeField] private Transform gameSceneTransform;
    [SerializeField] private Transform gamePlayAreaTransform;
    
    [SerializeField] private Transform backGroundTransform;
    
    /// <summary>
    /// The container whose local position is eased toward targetPosition to scroll the scene.
    /// </summary>
    [SerializeField] private Transform stationaryObjects;
    /// <summary>
    /// These parents receive pieces 1 and 2 of the list given to SetupBackground.
    /// </summary>
    [SerializeField] private Transform cloudParent;
    [SerializeField] private Transform groundParent;

    [SerializeField] private ParticleSystem[] firework = null;

    [SerializeField] private GameObject hintObject;
    [SerializeField] private Text hintText;

    /// <summary>
    /// Scroll destination. Update compares only its y; x is carried along.
    /// </summary>
    private Vector2 targetPosition;
    private Vector2 groundPosition;
    
    private GameObject backgroundPrefab;
    private List<GameObject> currentBackground = null;

    string[] wordsToUsed;

    public AudioClip bgm;
    Animator anim;
    Animator otherBGAnim;
    Animator hintAnim;

    public BackgroundViewPresenter() : base() {}

    public void Init()
    {
        // Without an Animator here, anim stays null for every Play*Anim call; the error log flags
        // that case.
        if (gamePlayAreaTransform.GetComponent<Animator>() != null) 
        {
            anim = gamePlayAreaTransform.GetComponent<Animator>();
        }
        else
        {
            UnityEngine.Debug.LogError("Animator not found!");
        }

        ActiveHint(true);

        hintAnim = hintObject.GetComponent<Animator>();

        // Position and target both start at the origin, so Update does nothing until a target is
        // set.
        stationaryObjects.localPosition = Vector2.zero;
        targetPosition = stationaryObjects.localPosition;
        groundPosition = stationaryObjects.localPosition;

        // Indices 0 and 1 are the only valid arguments to SetHintText and ResetHintText.
        wordsToUsed = new string[2] {"字的<color=#E6A046FF>顏色</color>是否跟樓層顏色相同?",
                                    "字的意思是否跟樓層顏色相同?"};

        hintText.text = string.Empty;

        // Fireworks start hidden and are shown again only by PlayFireworksParticle.
        foreach (ParticleSystem particle in firework)
        {
            particle.gameObject.SetActive(false);
        }
    }

    private void Update()
    {  
        // Lerp with t = 2 × deltaTime closes a fixed share of the remaining gap each frame, about
        // 3.3% at 60 fps. The motion therefore eases out and approaches the target without landing
        // on it exactly; the coroutines snap it at the end.
        if (stationaryObjects.localPosition.y != targetPosition.y)
        {
            stationaryObjects.localPosition = Vector2.Lerp(stationaryObjects.localPosition, targetPosition, Time.deltaTime * 2);
        }
    }
  
    /// <summary>
    /// Expects at least three pieces. Index 0 is the backdrop: it becomes the first child of
    /// gameSceneTransform, so it draws behind its siblings, and its y is reset to 0. Index 1 goes
    /// under cloudParent at (50, -55), and index 2 goes under groundParent at (50, 0). A null list
    /// leaves the previous background and otherBGAnim untouched.
    /// </summary>
    public void SetupBackground(List<GameObject> background = null) 
    {
        if (background != null)
        {
            currentBackground = background;

            // The backdrop's Animator is the one the OtherBG* methods drive.
            otherBGAnim = currentBackground[0].GetComponent<Animator>();

            for (int i = 0; i < currentBackground.Count; i++)
            {
                currentBackground[0].transform.SetParent(gameSceneTransform);
                currentBackground[0].transform.SetAsFirstSibling();
                currentBackground[0].transform.localScale = Vector3.one;

                RectTransform bgRectTransform = currentBackground[0].GetComponent<RectTransform>();
                Vector3 bgRectTransformVector3 = new Vector3(bgRectTransform.anchoredPosition.x, 0f, 0f);
                bgRectTransform.anchoredPosition3D = bgRectTransformVector3;

                currentBackground[1].transform.SetParent(cloudParent);
                currentBackground[1].transform.localScale = Vector3.one;

                RectTransform cloudRectTransform = currentBackground[1].GetComponent<RectTransform>();
                Vector3 cloudRectTransformVector3 = new Vector3(50f, -55f, 0f);
                cloudRectTransform.anchoredPosition3D = cloudRectTransformVector3;

                currentBackground[2].transform.SetParent(groundParent);
                currentBackground[2].transform.localScale = Vector3.one;

                RectTransform groundRectTransform = currentBackground[2].GetComponent<RectTransform>();
                Vector3 groundRectTransformVector3 = new Vector3(50f, 0f, 0f);
                groundRectTransform.anchoredPosition3D = groundRectTransformVector3;
            }
        }
    }

    public IEnumerator NextQuestionAnim()
    {
        // Lowers the target by one floor, 955.672 units; for example, y goes from 0 to -955.672.
        targetPosition = new Vector2(targetPosition.x, targetPosition.y - (4.77836f * 200));
      
        float time = 0;
        // Eases until the position is within 5 units above the target, then snaps onto it exactly,
        // so later moves start from an exact floor multiple.
        while (targetPosition.y < stationaryObjects.localPosition.y - 5)
        {

            time += Time.deltaTime;
            stationaryObjects.localPosition = Vector2.Lerp(stationaryObjects.localPosition, targetPosition, Time.deltaTime * 2);
            yield return null;
        }
      
        stationaryObjects.localPosition = targetPosition;
    }

    public IEnumerator NextQuestionWrongAnim(int dropAmt)
    {
        // Raises the target by dropAmt floors; dropAmt 3 gives 2867.016 units.
        float tempDistance = dropAmt * 200 * 4.77836f;
        targetPosition = new Vector2(targetPosition.x, targetPosition.y + (tempDistance));

        float time = 0;
        // dropAmt / 10 is integer division done before clamping. A dropAmt of 3 gives 0, clamped
        // to 1 second; 25 gives 2; 40 gives 4, clamped to 3.
        float timeLimit = Mathf.Clamp((dropAmt / 10), 1, 3); //depends on wrongCount, but choose between 1 - 3 seconds to drop

        // Continues until the minimum time has passed and the position is also within 5 units
        // below the target.
        while (time < timeLimit || targetPosition.y > stationaryObjects.localPosition.y + 5)
        {
            time += Time.deltaTime;
            stationaryObjects.localPosition = Vector2.Lerp(stationaryObjects.localPosition, targetPosition, Time.deltaTime * 2);
            yield return null;
        }

        stationaryObjects.localPosition = targetPosition;
    }

    public void SetTargetFloor(int currentFloor)
    {
        // Sets an absolute target, not a relative one: floor 2 gives y = -1911.344 and keeps the
        // current x. The movement itself happens in Update.
        targetPosition = new Vector2(stationaryObjects.localPosition.x, currentFloor * 200 * -4.77836f);
    }

    public void ActiveHint(bool isActive)
    {
        hintObject.SetActive(isActive);
    }

    public void SetHintText(int stringIndex)
    {
        // SetHintText and ResetHintText set the in and out bools opposite to each other, and both
        // replace the text with the wordsToUsed entry at the given index.
        hintAnim.SetBool("in", true);
        hintAnim.SetBool("out", false);
        hintText.text = wordsToUsed[stringIndex];
    }

    public void ResetHintText(int stringIndex)
    {
        hintAnim.SetBool("in", false);
        hintAnim.SetBool("out", true);
        hintText.text = wordsToUsed[stringIndex];
    }

    public void PlayStartAnim()
    {
        // Each Play*Anim method fires a trigger on the Animator that Init cached; the trigger
        // names must match that controller's parameters.
        anim.SetTrigger("start");
    }

    public void PlayStart2Anim()
    {
        anim.SetTrigger("start2");
    }

    public void PlayPauseAnim()
    {
        anim.SetTrigger("pause");
    }

    public void PlayResumeAnim()
    {
        anim.SetTrigger("resume");
    }

    public void PlayRestartAnim()
    {
        anim.SetTrigger("restart");
    }

    public void PlayEndAnim()
    {
        anim.SetTrigger("end");
    }

    public void PlayUpAnim()
    {
        anim.SetTrigger("up");
    }

    public void PlayFireworksParticle()
    {
        foreach(ParticleSystem particle in firework)
        {
            // The object is activated before Play because Init left it inactive.
            particle.gameObject.SetActive(true);
            particle.Play();
        }
    }
    public void OtherBGEndAnim()
    {
        // Clearing any pending reset trigger stops it from firing together with end.
        // SetupBackground must have received a list first, or otherBGAnim is unset.
        otherBGAnim.ResetTrigger("reset");
        otherBGAnim.SetTrigger("end");
    }

    public void OtherBGRestartAnim()
    {
        otherBGAnim.ResetTrigger("reset");
        otherBGAnim.SetTrigger("restart");
    }

    public void OtherBGResetAnim()
    {
        otherBGAnim.SetTrigger("reset");
    }

    /// <summary>
    /// True once SetupBackground has been given a non-null list.
    /// </summary>
    public bool GetCurrentBackground()
    {
        //return true when the background has been loaded
        if(currentBackground == null)
        {
            return false;
        }

        return true;
    }
}
}
