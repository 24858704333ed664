/*
 * Renders one game tile from a GameInfoGroupVO: icon, scope color and name, level, pro and beta
 * badges, lock and favourite heart. Set must run before clicks or level updates, since both read
 * the stored group. Clicks go to callbacks given in Set.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


public class GameButton : MonoBehaviour
{
    public Button btnGameButton;
    public Button btnFavourite;
    public Image imgFavourite;
    public Image imgFavouriteHeart;
    public Animator favouriteAnimator;

    public GameInfoGroupVO gameInfoGroupVO;
    
    public Image imgIcon;
    public Image imgScopeBG;
    public Text txtScopeType;
    public Text txtGameName;
    public Text txtLevel;
    public Image imgPro;
    public Image imgBeta;
    public GameObject goLock;

    private Action<GameInfoGroupVO, bool> onClickFavourite;
    private Action<GameInfoGroupVO, bool> onClickGameButton;

    /// <summary>
    /// Local favourite state, seeded from the server in Set and flipped on each click without
    /// waiting for a reply.
    /// </summary>
    private bool isFavouriteClicked = false;

    public void Awake()
    {
        this.btnFavourite.onClick.AddListener(OnClickFavourite);
        this.btnGameButton.onClick.AddListener(OnClickGameButton);
        this.favouriteAnimator.enabled = false;
    }
    
    public void Set(GameInfoGroupVO gameInfoGroupVO, bool isProUser, Action<GameInfoGroupVO, bool> onClickFavourite, Action<GameInfoGroupVO, bool> onClickGameButton)
    {
        // Disabled on every Set, so the favourite alphas written below show for the new game until
        // the next click.
        this.favouriteAnimator.enabled = false;
        this.onClickGameButton = onClickGameButton;
        this.onClickFavourite = onClickFavourite;
        
        this.gameInfoGroupVO = gameInfoGroupVO;
        imgIcon.sprite = PrefabTool.GetIcon(gameInfoGroupVO.localTrainingInfo.name);
        isFavouriteClicked = gameInfoGroupVO.serverGameInfo.IsFavorite();
        // Color and label share one short scope index, so entry n of each table belongs to the
        // same scope.
        imgScopeBG.color = PublicColor.ScopeGameButton[(int)PublicEnum.GetScopeTypeShort(gameInfoGroupVO.localTrainingInfo.scope)];
        txtScopeType.text =  PublicString.ScopeName[(int)PublicEnum.GetScopeTypeShort(gameInfoGroupVO.localTrainingInfo.scope)];
        txtGameName.text = gameInfoGroupVO.localTrainingInfo.nameChinese;
        // Unlocked when the game is neither pro nor beta, or when it is either and the user is
        // pro. Example: isPro true, isBeta false, isProUser false gives a locked tile with empty
        // level text.
        if ((gameInfoGroupVO.localTrainingInfo.isPro || gameInfoGroupVO.localTrainingInfo.isBeta) && isProUser || 
            !gameInfoGroupVO.localTrainingInfo.isPro && !gameInfoGroupVO.localTrainingInfo.isBeta) 
        {
            UpdateLevelText();
            goLock.SetActive(false);
        }
        else
        {
            goLock.SetActive(true);
            txtLevel.text = string.Empty;
        }
        
        if (gameInfoGroupVO.serverGameInfo.IsFavorite())
        {
            imgFavourite.SetAlpha(1f);    
            imgFavouriteHeart.SetAlpha(1f);    
        }
        else
        {
            imgFavourite.SetAlpha(0f);    
            imgFavouriteHeart.SetAlpha(0f);    
        }

        if (gameInfoGroupVO.localTrainingInfo.isPro)
        {
            imgPro.gameObject.SetActive(true);
        }
        else
        {
            imgPro.gameObject.SetActive(false);
        }

        if (gameInfoGroupVO.localTrainingInfo.isBeta)
        {
            imgBeta.gameObject.SetActive(true);
        }
        else
        {
            imgBeta.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rewrites the level text from the new server info whether or not the tile is locked.
    /// </summary>
    public void UpdateServerGameLevel(ServerGameInfo serverGameInfo)
    {
        this.gameInfoGroupVO.serverGameInfo = serverGameInfo;
        UpdateLevelText();
    }

    private void UpdateLevelText()
    {
        int level = 1;
        var gameLevel = gameInfoGroupVO.serverGameInfo.GetGameLevel();
        // Level-select games show unlock_level, others end_level; .Value throws if the chosen one
        // is null.
        if (gameInfoGroupVO.localTrainingInfo.isLevelSelect)
        {
            level = gameLevel.unlock_level.Value;
        }
        else
        {
            level = gameLevel.end_level.Value;
        }
        
        // Values below 1 display as 1, e.g. an end_level of 0 shows level 1.
        if (level < 1)
        {
            level = 1;
        }
        txtLevel.text = "等級" + level;
    }

    private void OnClickFavourite()
    {
        this.favouriteAnimator.enabled = true;
        // The trigger follows the state before the flip; the callback receives the state after it.
        if (isFavouriteClicked)
        {
            this.favouriteAnimator.SetTrigger("off");
        }
        else
        {
            this.favouriteAnimator.SetTrigger("on");
        }
        isFavouriteClicked = !isFavouriteClicked;
        onClickFavourite?.Invoke(gameInfoGroupVO, isFavouriteClicked);
    }

    private void OnClickGameButton()
    {
        // The second argument is whether the lock overlay is active.
        onClickGameButton?.Invoke(gameInfoGroupVO, goLock.activeSelf); 
    }
}
