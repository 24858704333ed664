// The host's part (what the engine and the start scene give the app): the backend stand-in, the app's view prefabs
// registered under the names the mediators load them by, the start scene's objects and the App object.
using System;
using System.Collections.Generic;
using System.Reflection;
using PureMVC.Interfaces;
using StandIn;
using StandIn.Backend;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Object = UnityEngine.Object;

public static class AppHost
{
    static readonly Assembly App_ = typeof(App).Assembly;

    // Entries given to a view's arrays of objects (cards, marks, icons, ...), as the prefab would have them; as many as
    // the view's index runs over where that is fixed (hint categories, digits, days of the week).
    const int Entries = 8;
    static readonly (Type view, string field, int count)[] Counts =
        { (typeof(LoadingPageView), "hintIcon", LoadingHint.GetHints().Length), (typeof(UserInfomationView), "numberSprite", 10), (typeof(UserInfomationView), "sevenDayProgressIcons", 7),
          (typeof(StatOverallView), "fillBar", 7), (typeof(StatOverallView), "mviText", 7), (typeof(StatOverallView), "mviGrade", 7), (typeof(StatOverallView), "points", 7),
          (typeof(QuestionGroup), "emojiPrefab", PublicString.EmotionString.Length), (typeof(QuestionGroup), "textPrefab", PublicString.SleepHourString.Length),
          (typeof(TrainingReportView), "trainingResultScopeChanges", 4), (typeof(RecordPageView), "txtTimeUnits", 5), (typeof(NotificationView), "weekDayButton", 7),
          (typeof(GameSettingView), "gameLevelButton", Enum.GetValues(typeof(PublicEnum.GameDefaltLevelType)).Length) };

    // Components a view takes from its own object (GetComponent in Awake), as the prefab has them beside it.
    static readonly (Type view, Type beside)[] Beside =
        { (typeof(PageGroupView), typeof(ScrollStepManager)), (typeof(ScrollStepManager), typeof(ScrollRect)), (typeof(ScrollPageView), typeof(ScrollConflictManager)),
          (typeof(ScrollConflictManager), typeof(ScrollRect)), (typeof(ParticlePoints), typeof(Image)),
          (typeof(QuestionnaireOption), typeof(Animator)), (typeof(ParticleSystem), typeof(ParticleSystemRenderer)),
          (typeof(StatProgressSubview), typeof(HorizontalLayoutGroup)), (typeof(StatCompareView), typeof(HorizontalLayoutGroup)),
          (typeof(InputfieldSlideScreen), typeof(InputField)) };

    // The prefabs a view instantiates (its GameObject fields) -> the component the view takes from the copy.
    static readonly (Type view, string field, Func<GameObject> make)[] Parts =
    {
        P(typeof(PopUpGroupView), "messageBoxPrefab", typeof(MessageBoxView)), P(typeof(PopUpGroupView), "messageBoxWithLoadingPrefab", typeof(MessageBoxView)),
        P(typeof(PopUpGroupView), "messageBoxWithPasswordPrefab", typeof(MessageBoxWithPasswordView)), P(typeof(PopUpGroupView), "maintenancePrefab", typeof(MaintenancePopUpView)),
        P(typeof(PopUpGroupView), "enterMessageBoxPrefab", typeof(EnterRefNoBoxView)), P(typeof(PopUpGroupView), "editGameSettingPrefab", typeof(EditGameSettingPopUp)),
        P(typeof(PopUpGroupView), "presonalInfoPrefab", typeof(PresonalInfoView)), P(typeof(PopUpGroupView), "purchaseBoxPrefab", typeof(PurchaseBoxView)),
        P(typeof(PopUpGroupView), "agreementPrefab", typeof(AgreementView)), P(typeof(PopUpGroupView), "agreementUpdatePredfab", typeof(AgreementView)),
        P(typeof(PopUpGroupView), "agreementTermsPrefab", typeof(AgreementTermsView)), P(typeof(PopUpGroupView), "purchaseIntroPreab", typeof(ProIntroBoxView)),
        P(typeof(PopUpGroupView), "purchaseSuccessPrefab", typeof(PurchaseSuccessPopUpView)), P(typeof(PopUpGroupView), "qrUpgradePopUpPrefab", typeof(QRUpgradePopUpView)),
        P(typeof(PopUpGroupView), "imgBlockPrefab", typeof(ImageFade)),
        P(typeof(MessageBoxView), "buttonPrefab", typeof(PopUpButton)), P(typeof(MessageBoxWithPasswordView), "buttonPrefab", typeof(PopUpButton)),
        P(typeof(EnterRefNoBoxView), "buttonPrefab", typeof(PopUpButton)), P(typeof(EditGameSettingPopUp), "buttonPrefab", typeof(PopUpButton)),
        P(typeof(Calendar), "dayPrefab", typeof(DayClass)), P(typeof(GamePageView), "tabButtonPrefab", typeof(FilterButton)),
        P(typeof(GamePageView), "gameButtonPrefab", typeof(GameButton)), P(typeof(LeaderBoardView), "leaderBoardElementPrefab", typeof(LeaderBoardElement)),
        P(typeof(MenuBarView), "menuBarButtonPrefab", typeof(MenuBarButton)), P(typeof(MiniTrainingProgressView), "progressDotPrefab", typeof(Image)),
        P(typeof(QuestionaireView), "questionGroupPrefab", typeof(QuestionGroup)), P(typeof(QuestionGroup), "emojiPrefab", typeof(QuestionnaireOption)),
        P(typeof(QuestionGroup), "textPrefab", typeof(QuestionnaireOption)), P(typeof(ScrollStepManager), "prefab", typeof(CanvasGroup)),
        P(typeof(StatCompareView), "tabButtonPrefab", typeof(TabButton)), P(typeof(StatProgressView), "tabButtonPrefab", typeof(TabButton)),
        P(typeof(TrainingPageView), "progressPointPrefab", typeof(TrainingProgressPoint)), P(typeof(TrainingPageView), "progressDotPrefab", typeof(Image)),
        P(typeof(TrainingReportView), "pointPrefab", typeof(Image)), P(typeof(TrainingReportView), "filterButtonPrefab", typeof(FilterButton)),
        P(typeof(UserInfomationView), "levelNumberPrefab", typeof(Image)),
        (typeof(UserInfomationView), "mviNumberPrefab", () => { GameObject d = Prefab(typeof(Image)); Blank(typeof(Image), "shadow", d.transform); return d; }),
    };

    // Animations whose events call the view's own methods (the Animator on the view's object, as events reach only
    // that object): the view's Animator field, the clip (the trigger it is played by), its length, its events.
    static readonly (Type view, string field, string clip, float length, (float at, string method)[] events)[] Clips =
    {
        (typeof(EndTrainingAnimationView), "animator", "in", 2f, new[] { (1f, "CallParticles"), (1.5f, "CallAddExp") }),
        (typeof(LevelUpAnimationView), "animator", "in", 2f, new[] { (1f, "GetNewLevel"), (1.2f, "CallFlyText") }),
    };

    static (Type, string, Func<GameObject>) P(Type view, string field, Type part) => (view, field, () => Prefab(part));

    // GameObject fields (or arrays of them) whose object carries a component the view takes from it (field.GetComponent<T>()).
    static readonly (Type view, string field, Type holds)[] Holding = { (typeof(RegisterView), "usernameTips", typeof(Text)), (typeof(StatProgressSubview), "pointPool", typeof(Image)) };

    // Prefab name (the mediator's PREFAB_NAME) -> the view class on it.
    static readonly (string name, Type view)[] Views =
    {
        ("LogoAnimation", typeof(LogoView)), ("LoadingPage", typeof(LoadingPageView)), ("MachineStatus", typeof(MachineStatusView)),
        ("InitPage", typeof(InitPageView)), ("LoginPage", typeof(LoginPageView)), ("UsernameLoginPage", typeof(OldLoginView)),
        ("RegisterPage", typeof(RegisterView)), ("ForgetPassword", typeof(ForgetPasswordView)), ("VerifyPage", typeof(RequestResetVerifyView)),
        ("ResetPassword", typeof(ResetPasswordView)), ("ResetOver", typeof(ResetOverView)), ("PopUpView", typeof(PopUpGroupView)),
        ("MiniLoading", typeof(MiniLoadingView)), ("WelcomePage", typeof(WelcomePageView)), ("EnterRefNoPage", typeof(EnterRefNoPageView)),
        ("HSS", typeof(PageGroupView)), ("MenuBar", typeof(MenuBarView)), ("UserInformation", typeof(UserInfomationView)),
        ("GamesPage", typeof(GamePageView)), ("RecordPage", typeof(RecordPageView)), ("TrainingPage", typeof(TrainingPageView)),
        ("StatPage", typeof(StatPageView)), ("SettingPage", typeof(AcountView)), ("ScrollPage", typeof(ScrollPageView)),
        ("GameSplashPage", typeof(GameSplashView)), ("LeaderBoardPopup", typeof(LeaderBoardView)), ("LevelUpAnimation", typeof(LevelUpAnimationView)),
        ("EndTrainingAnimation", typeof(EndTrainingAnimationView)), ("TrainingResult", typeof(TrainingReportView)),
        ("TrainingQuestionnaire", typeof(QuestionaireView)), ("EditDisplayNameView", typeof(EditNameView)), ("CameraPage", typeof(CameraPageView)),
        ("QRScanner", typeof(QRScanView)), ("LinkPage", typeof(LinkPageView)), ("LinkEmailPhonePage", typeof(LinkVerifyView)),
    };

    // Starts the backend stand-in and points the app at it (Server.baseUrl reads APP_SERVER_URL).
    public static BackendServer StartBackend()
    {
        BackendServer backend = BackendServer.Start();
        Environment.SetEnvironmentVariable("APP_SERVER_URL", backend.BaseUrl);
        return backend;
    }

    // Every app view prefab a job may load, in the "main" bundle.
    public static void Register()
    {
        foreach (var (name, view) in Views) Engine.RegisterAsset("main", name, Prefab(view, name));
    }

    // A view prefab: the placeholder with the components it has beside the view; in it, every component of the app's
    // own gets its prefabs and entries in its empty arrays of objects.
    public static GameObject Prefab(Type view, string name = null)
    {
        if (s_Depth > 6) return null;
        s_Depth++;
        try { return Build(view, name); }
        finally { s_Depth--; }
    }

    static int s_Depth;

    static GameObject Build(Type view, string name)
    {
        GameObject go = Engine.Placeholder(view, name);
        foreach (var (owner, beside) in Beside)
            foreach (Component c in go.GetComponentsInChildren<Component>(true))
                if (owner.IsInstanceOfType(c) && c.GetComponent(beside) == null) c.gameObject.AddComponent(beside);
        foreach (var (owner, field, clip, length, events) in Clips)
            foreach (MonoBehaviour c in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!owner.IsInstanceOfType(c)) continue;
                Animator animator = c.GetComponent<Animator>() ?? c.gameObject.AddComponent<Animator>();
                animator.runtimeAnimatorController ??= new RuntimeAnimatorController();
                AnimationClip played = new AnimationClip { name = clip, length = length };
                foreach (var (at, method) in events) played.AddEvent(new AnimationEvent { functionName = method, time = at });
                animator.runtimeAnimatorController.animationClips = new List<AnimationClip>(animator.runtimeAnimatorController.animationClips) { played }.ToArray();
                owner.GetField(field).SetValue(c, animator);
            }
        foreach (MonoBehaviour c in go.GetComponentsInChildren<MonoBehaviour>(true))
            if (c.GetType().Assembly == App_) Fill(c);
        // A control's own image is its target graphic (Button.image, Toggle.image), as a UI control is made.
        foreach (Selectable b in go.GetComponentsInChildren<Selectable>(true))
            if (b.targetGraphic == null) b.targetGraphic = b.GetComponent<Image>() ?? b.gameObject.AddComponent<Image>();
        // A pager's scroll view moves the pager's content, as the prefab wires them.
        foreach (ScrollStepManager p in go.GetComponentsInChildren<ScrollStepManager>(true))
            if (p.GetComponent<ScrollRect>().content == null) p.GetComponent<ScrollRect>().content = p.content;
        // An input field's placeholder is a Text child, as a UI input field is made.
        foreach (InputField f in go.GetComponentsInChildren<InputField>(true))
            if (f.placeholder == null) f.placeholder = (Text)Blank(typeof(Text), "Placeholder", f.transform);
        // A camera page's picture is 820 high, the height its shot is measured against (WebCamTool.CamShoot).
        foreach (BaseCameraPageView c in go.GetComponentsInChildren<BaseCameraPageView>(true))
            c.rawImage.rectTransform.sizeDelta = new Vector2(820, 820);
        return go;
    }

    static void Fill(MonoBehaviour view)
    {
        for (Type t = view.GetType(); t.Assembly == App_; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsLiteral || f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField)))) continue;
                Func<GameObject> make = Array.Find(Parts, p => p.view.IsAssignableFrom(t) && p.field == f.Name).make;
                Type e = f.FieldType.IsArray ? f.FieldType.GetElementType() : null;
                if (e == null && typeof(Object).IsAssignableFrom(f.FieldType) && (make != null || !(Object)f.GetValue(view)))
                    f.SetValue(view, make != null ? make() : Blank(f.FieldType, f.Name, view.transform));
                Type holds = Array.Find(Holding, h => h.view == t && h.field == f.Name).holds;
                if (holds != null && e == null && ((GameObject)f.GetValue(view)).GetComponent(holds) == null) ((GameObject)f.GetValue(view)).AddComponent(holds);
                if (e == null || !typeof(Object).IsAssignableFrom(e) || ((Array)f.GetValue(view)).Length > 0) continue;
                int n = Array.Find(Counts, c => c.view == t && c.field == f.Name).count;
                Array items = Array.CreateInstance(e, n > 0 ? n : Entries);
                for (int i = 0; i < items.Length; i++) items.SetValue(make != null ? make() : Blank(e, f.Name + i, view.transform), i);
                if (holds != null) foreach (GameObject item in items) item.AddComponent(holds);
                f.SetValue(view, items);
            }
    }

    // An entry: a blank child object (with the component asked for, made like a placeholder's), or a blank asset.
    static Object Blank(Type t, string name, Transform owner)
    {
        if (t == typeof(GameObject) || typeof(Transform).IsAssignableFrom(t))
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(owner, false);
            return t == typeof(GameObject) ? child : (Object)(child.GetComponent(t) ?? child.AddComponent(t));
        }
        if (t.IsAbstract) return t.IsAssignableFrom(typeof(Image)) ? Blank(typeof(Image), name, owner) : null;
        if (typeof(Component).IsAssignableFrom(t))
        {
            GameObject child = t.Assembly == App_ ? Prefab(t, name) : Engine.Placeholder(t, name);
            child?.transform.SetParent(owner, false);
            return child?.GetComponent(t);
        }
        Object blank = (Object)Activator.CreateInstance(t, true);
        blank.name = name;
        return blank;
    }

    // The start scene: what it holds besides App (the sound manager with its clips, the event system, the image picker's
    // receiver), and App; loaded on a fresh facade and IAP store manager, as in a new process.
    public static void Start()
    {
        typeof(PureMVC.Patterns.Facade).GetField("m_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        IAPStoreManager.Instance = null;
        Engine.RegisterScene("Start", () =>
        {
            SoundManager sound = new GameObject("SoundManager").AddComponent<SoundManager>();
            var clips = new List<AudioClip>();
            foreach (FieldInfo f in typeof(SoundManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                if (f.IsLiteral) clips.Add(new AudioClip { name = (string)f.GetValue(null), length = 1f });
            sound.audioClips = clips.ToArray();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            new GameObject("MainSceneController").AddComponent<PhotoLibraryTool>();
            new GameObject("App").AddComponent<App>();
        });
        UnityEngine.SceneManagement.SceneManager.LoadScene("Start");
    }

    // The first screen once it is shown: the init page (no saved account) or the main page (signed in); else null.
    public static string FirstScreen()
    {
        IFacade facade = AppFacade.Instance;
        BaseView init = facade.RetrieveMediator(InitPageMediator.NAME)?.ViewComponent;
        if (init != null && init.gameObject.activeInHierarchy) return "init page";
        if (facade.HasMediator(PageGroupMediator.NAME)) return "main page";
        return null;
    }
}
