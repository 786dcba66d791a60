using UnityEngine;

public class UIManager : MonoBehaviour
{
    private enum MessageAction
    {
        None,
        UnlockItem,
        SkipMission,
        GDPRConsent
    }

    private static readonly string PrevVersionKey = "LastRunVersion";

    /// <summary>
    /// This build's version, saved for the next start; MenuControls migrates settings saved by
    /// versions before 1.06 and 1.08.
    /// </summary>
    private const string AppVersion = "1.08";

    public Color ImportantColor = new Color(1f, 0.78f, 0.25f);

    public Color WarningColor = new Color(1f, 0.35f, 0.2f);

    [Space(5)]
    public MissionsManager MissionsMng;
    public AdsSystem AdsSystem;
    public PanelMenus MenusPanel;
    public PanelGame GamePanel;

    [Space(5)]
    public MenuMissions MissionsMenu;
    public MenuBriefing BriefingMenu;
    public MenuAircraft AircraftMenu;
    public MenuFreeFlight FreeFlightMenu;
    public MenuSettings SettingsMenu;
    public MenuControls ControlsMenu;
    public MenuCoins CoinsMenu;
    public MenuPauseMission PauseMenu;
    public MenuEndMission EndMenu;
    public RewardedAdsOffer RewardedAds;

    [Space(5)]
    public GameObject BackButton;
    public UILabel BackLabelLarge;
    public UILabel BackLabelSmall;

    [Space(5)]
    public GameObject MessageBox;
    public UILabel MessageLabel;
    public GameObject MessageYesNo;
    public GameObject MessageOk;

    [Space(5)]
    public UILabel AdsErrorLabel;

    [Space(5)]
    public UIWidget FadeWidget;
    public float FadeInTime = 0.5f;

    public AudioClip ClickSound;

    private MenuBase[] tabMenus;
    private MenuBase crtMenu;
    private MenuBaseMain lastMainMenu;
    private MenuBase pendingMenu;
    private MenuBaseMain launchMenu;

    private Mission briefingMission;
    private Mission viewerMission;
    private Mission freeFlightMission;

    private bool switchingMission;
    private bool paused;
    private float pausedTimeScale = 1f;
    private bool fundsLoaded;

    private float fadeAlpha = 1f;
    private bool deepFade = true;

    private MessageAction messageAction;
    private AudioSource clickSource;

    public FollowCams Cams
    {
        get { return MissionsMng.Cams; }
    }

    /// <summary>
    /// True while the screen is held black for a mission switch.
    /// </summary>
    public bool IsDeepFadeOut
    {
        get { return deepFade; }
    }

    private void Awake()
    {
        Useful.UseUIManager = this;
        Useful.UseScreenAspect = (float)Screen.width / Screen.height;
        Useful.UseUIScreenHeight = MenusPanel.Root.activeHeight;
        Useful.UseTouchControls = !Useful.IsDesktopApp;
        clickSource = Useful.AddSoundEffect(gameObject, ClickSound, false);
    }

    /// <summary>
    /// Runs after every Awake: initialises the panels, the missions, the ads (which load the funds)
    /// and the menus in the order they need, then shows the missions menu on the menu mission.
    /// </summary>
    private void Start()
    {
        // Empty on a first run.
        string prevVersion = PlayerPrefs.GetString(PrevVersionKey);
        PlayerPrefs.SetString(PrevVersionKey, AppVersion);

        MenusPanel.OneTimeInit();
        GamePanel.OneTimeInit();
        MissionsMng.OneTimeInit();
        AdsSystem.OneTimeInit(this, prevVersion);
        // The balance now holds the saved funds, or DefaultStartFunds on a first run.
        fundsLoaded = true;
        SetNumWings(MissionsMng.GetCrtNumW(), MissionsMng.GetTotNumW(), MissionsMng.GetPurNumW());

        SettingsMenu.OneTimeInit(this);
        ControlsMenu.OneTimeInit(this, prevVersion);
        MissionsMenu.OneTimeInit(this);
        AircraftMenu.OneTimeInit(this);
        FreeFlightMenu.OneTimeInit(this);
        CoinsMenu.OneTimeInit(this);
        PauseMenu.OneTimeInit(this);
        EndMenu.OneTimeInit(this);

        tabMenus = new MenuBase[] { MissionsMenu, BriefingMenu, AircraftMenu, FreeFlightMenu, CoinsMenu };
        MenuBase[] screens = { MissionsMenu, BriefingMenu, AircraftMenu, FreeFlightMenu, SettingsMenu, ControlsMenu, CoinsMenu, PauseMenu, EndMenu };
        foreach (MenuBase screen in screens)
        {
            screen.SetActive(false);
        }
        MessageBox.SetActive(false);

        viewerMission = MissionsMng.FindMission(Mission.UniqueIdViewer, false);
        freeFlightMission = MissionsMng.FindMission(Mission.UniqueIdFreeFlight, false);
        UnlockFreeFlight();

        // CrtMission is the menu mission (Missions[0]), already in the scene.
        launchMenu = MissionsMenu;
        pendingMenu = MissionsMenu;
        Step2AttachUIToMission(MissionsMng.CrtMission);
        Step3StartNewMission(false);

        // No consent saved yet (AdsSystem.OneTimeInit applies a saved one): the player is asked.
        if (AdsSystem.GDPRConsent <= 0)
        {
            OnShowPrivacy();
        }
    }

    /// <summary>
    /// The main screen's PRIVACY POLICY entry asks the consent question again.
    /// </summary>
    private void OnShowPrivacy()
    {
        messageAction = MessageAction.GDPRConsent;
        ShowMessage("PRIVACY: DO YOU CONSENT TO PERSONALISED ADS? WITHOUT CONSENT NO ADS ARE LOADED, SO NO WINGS CAN BE EARNED BY WATCHING THEM.", true);
    }

    private void Update()
    {
        if (!deepFade && fadeAlpha > 0f)
        {
            fadeAlpha = Mathf.Max(0f, fadeAlpha - Useful.RealDT / FadeInTime);
            FadeWidget.alpha = fadeAlpha;
            if (fadeAlpha <= 0f)
            {
                FadeWidget.gameObject.SetActive(false);
            }
        }
    }

    #region Fades and sounds
    /// <summary>
    /// Blacks the screen at once. A deep fade holds until the next mission starts; otherwise the
    /// screen fades back in over FadeInTime.
    /// </summary>
    public void FadeOut(bool deep)
    {
        fadeAlpha = 1f;
        deepFade = deep;
        FadeWidget.alpha = 1f;
        FadeWidget.gameObject.SetActive(true);
    }

    public void PlayClickButtonSound()
    {
        clickSource.Play();
    }
    #endregion

    #region Screens
    /// <summary>
    /// Shows a menu in place of the current one. The aircraft menu shows the viewer mission's
    /// aircraft and the other main menus sit on the menu mission, so a main menu on the other kind
    /// of mission switches the mission first and shows the menu when it has started.
    /// </summary>
    private void SwitchToMenu(MenuBase menu)
    {
        if (switchingMission)
        {
            return;
        }
        if (menu is MenuBaseMain)
        {
            Mission.TypeGameplay needed = (menu == AircraftMenu) ? Mission.TypeGameplay.Viewer : Mission.TypeGameplay.Menu;
            if (MissionsMng.CrtMission.TypeOfMission != needed)
            {
                pendingMenu = menu;
                StartMission((needed == Mission.TypeGameplay.Viewer) ? viewerMission : MissionsMng.Missions[0]);
                return;
            }
        }
        if (crtMenu != null && crtMenu != menu)
        {
            HideCrtMenu();
        }
        crtMenu = menu;
        if (menu is MenuBaseMain)
        {
            lastMainMenu = (MenuBaseMain)menu;
        }
        menu.SetActive(true);
        UICheckbox tab = menu.GetMenuCheckbox();
        if (tab != null && !tab.isChecked)
        {
            tab.isChecked = true;
        }
        RefreshBackButton();
    }

    /// <summary>
    /// The old tab is cleared by hand too, so a tab bar without a radio group still has one checked.
    /// </summary>
    private void HideCrtMenu()
    {
        UICheckbox tab = crtMenu.GetMenuCheckbox();
        crtMenu.SetActive(false);
        if (tab != null)
        {
            tab.isChecked = false;
        }
        crtMenu = null;
    }

    /// <summary>
    /// A main menu's back texts are shown, or the button hides when it has no BackFunction. Other
    /// screens go back to the last main menu.
    /// </summary>
    private void RefreshBackButton()
    {
        MenuBaseMain main = crtMenu as MenuBaseMain;
        bool show = (main == null) || !string.IsNullOrEmpty(main.BackFunction);
        BackButton.SetActive(show);
        if (show)
        {
            BackLabelLarge.text = (main != null) ? main.BackButtonTextLarge : "BACK";
            BackLabelSmall.text = (main != null) ? main.BackButtonTextSmall : "BACK";
        }
    }

    /// <summary>
    /// Tab checkboxes send their state here (above 0: checked, 2: by the player); the checked tab's
    /// menu is shown.
    /// </summary>
    private void OnMenuTab(int val)
    {
        if (val <= 0)
        {
            return;
        }
        foreach (MenuBase menu in tabMenus)
        {
            UICheckbox tab = menu.GetMenuCheckbox();
            if (menu != crtMenu && tab != null && tab.isChecked)
            {
                if (val > 1)
                {
                    PlayClickButtonSound();
                }
                SwitchToMenu(menu);
                return;
            }
        }
    }

    private void OnBack()
    {
        PlayClickButtonSound();
        MenuBaseMain main = crtMenu as MenuBaseMain;
        if (main == null)
        {
            SwitchToMenu(lastMainMenu);
        }
        else
        {
            SendMessage(main.BackFunction, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void OnBackToMissions()
    {
        SwitchToMenu(MissionsMenu);
    }

    private void OnShowSettings()
    {
        PlayClickButtonSound();
        SwitchToMenu(SettingsMenu);
    }

    private void OnShowControls()
    {
        PlayClickButtonSound();
        SwitchToMenu(ControlsMenu);
    }

    public void OpenBriefing(Mission mission)
    {
        briefingMission = mission;
        BriefingMenu.Populate(mission);
        SwitchToMenu(BriefingMenu);
    }

    /// <summary>
    /// Opens the coins menu with its not-enough-funds notice.
    /// </summary>
    public void OpenCoinsNotEnoughFunds()
    {
        CoinsMenu.EnableNotEnoughFunds = true;
        SwitchToMenu(CoinsMenu);
    }

    public void SetUnitsMeasure(float sliderVal)
    {
        SettingsMenu.SetUnitsMeasure(sliderVal, false, true);
    }

    public bool UseCustomItem(FFParamType itemType, string itemDescr)
    {
        return FreeFlightMenu.IsCustomItemInUse(itemType, itemDescr);
    }

    /// <summary>
    /// The free-flight tab shows once free flight can be reached (a reward opened it, locked or not).
    /// </summary>
    public void UnlockFreeFlight()
    {
        FreeFlightMenu.MenuCheckbox.gameObject.SetActive(freeFlightMission.LockStatus != LockState.LockedAway);
    }
    #endregion

    #region Mission switch
    private void StartMission(Mission mission)
    {
        if (switchingMission)
        {
            return;
        }
        switchingMission = true;
        // The regular ads and a chosen pack's ads show at the switch (AdsSystem.ShowAd checks which may).
        AdsSystem.ShowAd(AdsSystem.AdType.Video);
        StartCoroutine(MissionsMng.StartNewMission(mission.MissionCode));
    }

    /// <summary>
    /// A still locked mission is paid for, only when the balance covers it (otherwise the coins
    /// menu opens with its notice). True when the mission is open to play.
    /// </summary>
    public bool PayUnlockIfLocked(Mission mission)
    {
        if (mission.LockStatus == LockState.Locked)
        {
            if (MissionsMng.ChangeMissionLockStatus(mission, 0) < 0)
            {
                OpenCoinsNotEnoughFunds();
                return false;
            }
            foreach (Mission m in MissionsMng.Missions)
            {
                MissionsMenu.RefreshMissionStatusInfo(m);
            }
        }
        return mission.LockStatus >= LockState.Unlocked;
    }

    private void OnStartMission()
    {
        PlayClickButtonSound();
        if (!PayUnlockIfLocked(briefingMission))
        {
            return;
        }
        MissionsMenu.SaveLoadLastPlayedMission();
        launchMenu = MissionsMenu;
        StartMission(briefingMission);
    }

    /// <summary>
    /// Briefing SKIP: an open mission not yet passed can be marked passed for the skip fee.
    /// </summary>
    private void OnSkipMission()
    {
        PlayClickButtonSound();
        if (briefingMission.LockStatus != LockState.Unlocked)
        {
            return;
        }
        messageAction = MessageAction.SkipMission;
        ShowMessage(string.Format("SKIP THIS MISSION FOR {0} WINGS?", briefingMission.SkipFee), true);
    }

    private void OnStartFreeFlight()
    {
        PlayClickButtonSound();
        if (!PayUnlockIfLocked(freeFlightMission))
        {
            return;
        }
        FreeFlightMenu.PrepareFreeFlightMission(freeFlightMission);
        launchMenu = FreeFlightMenu;
        StartMission(freeFlightMission);
    }

    public void Step0BlackScreen()
    {
        FadeOut(true);
    }

    /// <summary>
    /// Hides every screen and unlinks the game panel before the old mission is cleaned up. Time
    /// runs again, as the switch waits for fixed updates.
    /// </summary>
    public void Step1CleanupForNewMission()
    {
        Time.timeScale = 1f;
        paused = false;
        MessageBox.SetActive(false);
        if (crtMenu != null)
        {
            HideCrtMenu();
        }
        if (PauseMenu.ActiveSelf)
        {
            PauseMenu.SetActive(false);
        }
        if (EndMenu.ActiveSelf)
        {
            EndMenu.SetActive(false);
        }
        MenusPanel.SetActive(false);
        GamePanel.LinkToMission(null);
        GamePanel.SetActive(false);
    }

    public void Step2AttachUIToMission(Mission mission)
    {
        GamePanel.LinkToMission(mission);
    }

    /// <summary>
    /// A gameplay mission gets the game panel with input on and, on a touch platform, the tilt
    /// calibrated to the way the device is held (unless auto calibration is off). The menu and
    /// viewer missions get the menus: the one asked for, or the missions menu (the aircraft menu on
    /// the viewer). After a passed mission the next open mission's briefing shows instead of the list.
    /// </summary>
    public void Step3StartNewMission(bool gameplayNotViewer)
    {
        switchingMission = false;
        deepFade = false;
        if (gameplayNotViewer)
        {
            MenusPanel.SetActive(false);
            GamePanel.SetActive(true);
            GamePanel.EnableDisableGameUI(PanelGame.UIMode.Play);
            GamePanel.EnableDisableGameplay(true);
            if (Useful.UseTouchControls && Useful.AutoCalibrate)
            {
                Useful.CalibrateTiltControl();
            }
            return;
        }
        GamePanel.SetActive(false);
        Mission.TypeGameplay type = MissionsMng.CrtMission.TypeOfMission;
        if (type == Mission.TypeGameplay.Menu)
        {
            GamePanel.EnableDisableGameplay(false, inMainMenu: true);
        }
        MenusPanel.SetActive(true);

        MenuBase menu = pendingMenu;
        pendingMenu = null;
        if (menu == null)
        {
            menu = (type == Mission.TypeGameplay.Viewer) ? AircraftMenu : (MenuBase)MissionsMenu;
        }
        if (menu == MissionsMenu && MissionsMenu.TowardNextMission)
        {
            MissionsMenu.TowardNextMission = false;
            Mission next = MissionsMenu.SelectNextMission();
            if (next != null)
            {
                OpenBriefing(next);
                return;
            }
        }
        SwitchToMenu(menu);
    }
    #endregion

    #region Pause
    /// <summary>
    /// Stops the mission: input off, time frozen, and the pause menu, or the end menu once the
    /// mission is over, filled from the mission's progress.
    /// </summary>
    public void OnPause()
    {
        if (paused || switchingMission)
        {
            return;
        }
        paused = true;
        GamePanel.EnableDisableGameplay(false);
        pausedTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        SettingsMenu.StoreOtherSettings();
        GamePanel.SetActive(false);
        if (MissionsMng.MissionOver != MissionsManager.MissionContinues)
        {
            EndMenu.SetActive(true);
        }
        else
        {
            PauseMenu.SetActive(true);
        }
    }

    private void OnResume()
    {
        if (!paused || MissionsMng.MissionOver != MissionsManager.MissionContinues)
        {
            return;
        }
        PlayClickButtonSound();
        paused = false;
        PauseMenu.SetActive(false);
        Time.timeScale = pausedTimeScale;
        GamePanel.SetActive(true);
        GamePanel.EnableDisableGameplay(true);
    }

    private void OnRestart()
    {
        PlayClickButtonSound();
        Mission mission = MissionsMng.CrtMission;
        if (mission.TypeOfMission == Mission.TypeGameplay.FreeFlight)
        {
            FreeFlightMenu.PrepareFreeFlightMission(mission);
        }
        StartMission(mission);
    }

    /// <summary>
    /// Returns to the menu the mission was started from; after a passed mission the missions menu
    /// heads for the next one.
    /// </summary>
    private void OnBackToMenu()
    {
        PlayClickButtonSound();
        if (MissionsMng.MissionOver > 0 && launchMenu == MissionsMenu)
        {
            MissionsMenu.TowardNextMission = true;
        }
        SwitchToMenu(launchMenu);
    }
    #endregion

    #region Wings and unlocks
    /// <summary>
    /// Shows the current wings on the coin labels and saves the values; -1 leaves a value as it is.
    /// Nothing is saved before the ads system has loaded the saved funds.
    /// </summary>
    public void SetNumWings(int crt, int tot, int pur)
    {
        if (crt != -1)
        {
            string fundsText = crt.ToString();
            CoinsMenu.FundsLabel.text = fundsText;
            CoinsMenu.FundsLabelOnBttn.text = fundsText;
        }
        if (!fundsLoaded)
        {
            return;
        }
        if (crt != -1)
        {
            AdsSystem.SaveCrtVal(crt);
        }
        if (tot != -1)
        {
            AdsSystem.SaveTotVal(tot);
        }
        if (pur != -1)
        {
            AdsSystem.SavePurVal(pur);
        }
    }

    /// <summary>
    /// Asks whether to buy a free-flight item; MenuFreeFlight remembers which one.
    /// </summary>
    public void ShowMessageUnlock(string kind, string name, int cost)
    {
        messageAction = MessageAction.UnlockItem;
        string message = string.IsNullOrEmpty(kind) ?
            string.Format("UNLOCK '{0}' FOR {1} WINGS?", name, cost) :
            string.Format("UNLOCK {0} '{1}' FOR {2} WINGS?", kind, name, cost);
        ShowMessage(message, true);
    }

    public void ShowMessageCantUnlock(string reason)
    {
        messageAction = MessageAction.None;
        ShowMessage(reason, false);
    }

    private void ShowMessage(string text, bool askYesNo)
    {
        MessageLabel.text = text;
        MessageYesNo.SetActive(askYesNo);
        MessageOk.SetActive(!askYesNo);
        MessageBox.SetActive(true);
    }

    /// <summary>
    /// YES pays for the asked unlock or skip (a short balance opens the coins menu's notice), or
    /// gives full ads consent (3).
    /// </summary>
    private void OnMessageYes()
    {
        PlayClickButtonSound();
        MessageBox.SetActive(false);
        MessageAction action = messageAction;
        messageAction = MessageAction.None;
        if (action == MessageAction.UnlockItem)
        {
            if (!FreeFlightMenu.UnlockCurrentItem())
            {
                OpenCoinsNotEnoughFunds();
            }
        }
        else if (action == MessageAction.SkipMission)
        {
            if (MissionsMng.ChangeMissionLockStatus(briefingMission, 0) < 0)
            {
                OpenCoinsNotEnoughFunds();
            }
            else
            {
                MissionsMenu.RefreshMissionStatusInfo(briefingMission);
                SwitchToMenu(MissionsMenu);
            }
        }
        else if (action == MessageAction.GDPRConsent)
        {
            AdsSystem.SetGDPRConsent(3);
        }
    }

    /// <summary>
    /// NO and OK both close the message; NO to the ads consent saves no consent (1).
    /// </summary>
    private void OnMessageNo()
    {
        PlayClickButtonSound();
        if (messageAction == MessageAction.GDPRConsent)
        {
            AdsSystem.SetGDPRConsent(1);
        }
        messageAction = MessageAction.None;
        MessageBox.SetActive(false);
    }
    #endregion

    #region Ads
    public void AfterAdShown(AdsSystem.AdType adType, int wingsAdded)
    {
        LogAdsNetworkEvent(string.Format("{0} ad rewarded with {1} wings", adType, wingsAdded));
        CoinsMenu.EnableDisableAdsPacksAndRegulars();
        RefreshRewardedAdsMode();
    }

    public void RefreshRewardedAdsMode()
    {
        RewardedAds.Refresh(AdsSystem);
        CoinsMenu.RefreshAdsButtons();
    }

    public void LogAdsNetworkEvent(string text)
    {
        Debug.Log("[Ads] " + text);
    }

    /// <summary>
    /// Shows the ads error text; null hides it.
    /// </summary>
    public void SetAdsNetworkError(string error)
    {
        AdsErrorLabel.text = error ?? string.Empty;
        AdsErrorLabel.gameObject.SetActive(error != null);
    }
    #endregion
}
