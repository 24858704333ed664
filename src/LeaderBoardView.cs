/*
 * Builds and shows a leaderboard popup. Init instantiates one row from the prefab for the player
 * under elementMeParent and one row per member under elementParent. It ranks members by list
 * position from 1 and fills the banner with the player's mvi score, tier label and rank. SetIcons
 * later matches downloaded images to rows by m_id. PopOn and OnClickClose fire the animator's
 * popOn and popOff triggers and toggle imgBlock and root interactivity through Wait callbacks.
 * OnClickClose ends by running onBackComplete.
 */
using System;
 using System.Collections.Generic;
 using UnityEngine;
 using UnityEngine.UI;
 
 public class LeaderBoardView : BaseView
 {
     [Header("Canvas")]
     public CanvasGroup rootCanvasGroup;
 
     [Header("Layout")]
     public Transform elementParent;
     public Transform elementMeParent;
 
     [Header("Other")]
     public Animator animator;
     public Button btnBack;
     public ScrollRect scrollRect;
 
     [Header("LeaderBoardElementPrefab")]
     public GameObject leaderBoardElementPrefab;
 
     /// <summary>
     /// Member rows are kept so SetIcons can reach them. The player row is held separately in
     /// playerLeaderBoardElement.
     /// </summary>
     private List<LeaderBoardElement> memberLeaderBoardElements;
     private LeaderBoardElement playerLeaderBoardElement;
 
     [Header("Banner")]
     public Text bannerMVI;
     public Text bannerRank;
     public Text masterRange;
     public Image imgBlock;
 
     public Action onBackComplete;
 
     protected override void Awake()
     {
         base.Awake();
         btnBack.onClick.AddListener(OnClickClose);
     }
 
     public void Init(List<UserBase> members, UserBase player, Action onBackComplete)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LeaderBoardView::Init");
 
         this.onBackComplete = onBackComplete;
         // Starts a fresh list on each Init.
         memberLeaderBoardElements = new List<LeaderBoardElement>();
 
         GameObject leaderBoardElementObj = Instantiate(leaderBoardElementPrefab);
         // With worldPositionStays false, the row keeps the prefab's local layout values under the
         // new parent.
         leaderBoardElementObj.transform.SetParent(elementMeParent, false);
         playerLeaderBoardElement = leaderBoardElementObj.GetComponent<LeaderBoardElement>();
 
         InitPlayerLeaderBoardElement(playerLeaderBoardElement, player);
 
         // A null members list leaves only the player row.
         if (members != null)
         {
             for (int i = 0; i < members.Count; i++)
             {
                 leaderBoardElementObj = Instantiate(leaderBoardElementPrefab);
                 leaderBoardElementObj.transform.SetParent(elementParent, false);
 
                 LeaderBoardElement leaderBoardElement = leaderBoardElementObj.GetComponent<LeaderBoardElement>();
                 // Rank is i + 1, so list order is the ranking: the first member shows rank 1.
                 InitLeaderBoardElement(leaderBoardElement, members[i], i + 1);
 
                 memberLeaderBoardElements.Add(leaderBoardElement);
             }
         }
     }
 
     public void InitLeaderBoardElement(LeaderBoardElement leaderBoardElement, UserBase userBase, int rank)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LeaderBoardView::InitLeaderBoardElement");
 
         // The score is the "mvi" scope's bpi, floored; for example, 4799.9 shows as 4799.
         var mviScopeBPI = userBase.GetScopeBPI("mvi");
         leaderBoardElement.Init(userBase.m_id, userBase.name_display, rank, Mathf.FloorToInt(mviScopeBPI.bpi));
 
         // False gives member styling; the player row passes true.
         leaderBoardElement.SetBackground(false);
     }
 
     public void InitPlayerLeaderBoardElement(LeaderBoardElement leaderBoardElement, UserBase userBase)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LeaderBoardView::InitPlayerLeaderBoardElement");
 
         var mviScopeBPI = userBase.GetScopeBPI("mvi");
         // A player without an mvi scope gets score 0 and rank 0. That gives the banner "--" and
         // the below-300 tier label.
         int bpi = 0;
         int rank = 0;
         if (mviScopeBPI != null)
         {
             bpi = Mathf.FloorToInt(mviScopeBPI.bpi);
             rank = mviScopeBPI.rank;
         }
         leaderBoardElement.Init(userBase.m_id,  userBase.name_display, rank, bpi);
 
         leaderBoardElement.SetBackground(true);
 
         masterRange.text = GetRankName(bpi);
         bannerMVI.text = bpi.ToString();
         // Caps the banner rank. For example, 1000 shows "999+", 999 shows "999", and 0 or a
         // negative rank shows "--".
         if (rank >= 1000)
         {
             bannerRank.text = "999+";
         }
         else if (rank > 0)
         {
             bannerRank.text = rank.ToString();
         }
         else
         {
             bannerRank.text = "--";
         }
     }
 
     /// <summary>
     /// Checks thresholds from highest to lowest, so the first match wins. The bands are 300 wide
     /// from 300 upward, and the top band has no upper check. For example, 4500 returns the
     /// 4500-4799 label, 9000 returns the same label as 6300, and 299 falls to the last branch.
     /// </summary>
     public string GetRankName(int mvi)
     {
         if (mvi >= 6300)
         {
             return "傳說I | 6300-8000";
         }
         else if (mvi >= 6000)
         {
             return "傳說II | 6000-6299";
         }
         else if (mvi >= 5700)
         {
             return "傳說III | 5700-5999";
         }
         else if (mvi >= 5400)
         {
             return "大師I | 5400-5699";
         }
         else if (mvi >= 5100)
         {
             return "大師II | 5100-5399";
         }
         else if (mvi >= 4800)
         {
             return "大師III | 4800-5099";
         }
         else if (mvi >= 4500)
         {
             return "精英I | 4500-4799";
         }
         else if (mvi >= 4200)
         {
             return "精英II | 4200-4499";
         }
         else if (mvi >= 3900)
         {
             return "精英III | 3900-4199";
         }
         else if (mvi >= 3600)
         {
             return "水晶I | 3600-3899";
         }
         else if (mvi >= 3300)
         {
             return "水晶II | 3300-3599";
         }
         else if (mvi >= 3000)
         {
             return "水晶III | 3000-3299";
         }
         else if (mvi >= 2700)
         {
             return "黃金I | 2700-2999";
         }
         else if (mvi >= 2400)
         {
             return "黃金II | 2400-2699";
         }
         else if (mvi >= 2100)
         {
             return "黃金III | 2100-2399";
         }
         else if (mvi >= 1800)
         {
             return "白銀I | 1800-2099";
         }
         else if (mvi >= 1500)
         {
             return "白銀II | 1500-1799";
         }
         else if (mvi >= 1200)
         {
             return "白銀III | 1200-1499";
         }
         else if (mvi >= 900)
         {
             return "青銅I | 900-1199";
         }
         else if (mvi >= 600)
         {
             return "青銅II | 600-899";
         }
         else if (mvi >= 300)
         {
             return "青銅III | 300-599";
         }
         else
         {
             return "-- | 300以下未列入分區";
         }
     }
 
     public void PopOn()
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LeaderBoardView::PopOn");
 
         animator.SetTrigger("popOn");
         PlayPopUpSound();
 
         // imgBlock stays shown until this Wait0500 callback hides it, which covers the popOn
         // animation.
         Wait(WaitConst.Wait0500, () =>
         {
             imgBlock.gameObject.SetActive(false);
         });
     }
 
     private void OnClickClose()
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LeaderBoardView::OnClickClose");
 
         // Shows imgBlock again and disables the root group before popOff, so a second tap cannot
         // start another close.
         imgBlock.gameObject.SetActive(true);
         PlayOtherButtonClick();
         PopOff();
 
         rootCanvasGroup.interactable = false;
 
         // onBackComplete runs from a Wait0500 callback after the popOff trigger.
         Wait(WaitConst.Wait0500, () =>
         {
             OnBackComplete();
         });
     }
 
     public void PopOff()
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LeaderBoardView::PopOff");
 
         animator.SetTrigger("popOff");
     }
 
     private void OnBackComplete()
     {
         if (onBackComplete != null)
         {
             onBackComplete();
         }
     }
 
     public void SetIcons(DownloadImageGroupVO downloadImageGroupVO)
     {
         if (Debugger.IsShowLog(Debugger.LogType.View))
             Debugger.Log(Debugger.LogType.View, "LeaderBoardView::SetIcons");
 
         // Looks up images by each row's m_id. A row with no matching image keeps its current
         // icon.
         var imageVO = downloadImageGroupVO.GetImageVOByName(playerLeaderBoardElement.m_id);
 
         if (imageVO != null)
             playerLeaderBoardElement.SetIcon(imageVO);
 
         for (int i = 0; i < memberLeaderBoardElements.Count; i++)
         {
             var imageVOByName = downloadImageGroupVO.GetImageVOByName(memberLeaderBoardElements[i].m_id);
 
             if (imageVOByName == null)
             {
                 continue;
             }
             else
             {
                 memberLeaderBoardElements[i].SetIcon(imageVOByName);
             }
         }
     }
 
     private void PlayOtherButtonClick()
     {
         SoundManager.instance.PlayOtherButtonClick();
     }
 
     private void PlayPopUpSound()
     {
         // 特製聲音無重播功能
         rootCanvasGroup.interactable = false;
         // The root group becomes interactive only in the Wait1000 callback, later than the
         // Wait0500 in PopOn that hides imgBlock.
         SoundManager.instance.PlayPopUpAppear();
         Wait(WaitConst.Wait1000, () =>
         {
             rootCanvasGroup.interactable = true;
         });
     }
 }
