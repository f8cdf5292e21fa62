/*
 * A singleton that switches the menu between screens. On Start it gathers every
 * MenuScreenController beneath it, including inactive ones, hides them, keys them by their screen
 * value and opens the main menu. ChangeScreen leaves the current screen, either triggering its
 * Hide animation or deactivating it, then activates the new screen, applies its top bar, season
 * bar, friends, quests and background flags, moves the camera and fires onNavigate. Each Navigate
 * method records where the back button leads before switching, and NavigateBack replays that
 * target, using flags that remember which customization or loadout path was taken.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuNavigationController : MonoBehaviour
{
    #region Const members
    private const string MENUANIMATION_DEFAULT = "Default";
    /// <summary>
    /// Trigger names set on a screen's menuAnimator.
    /// </summary>
    private const string MENUANIMATION_SHOW = "Show";
    private const string MENUANIMATION_HIDE = "Hide";
    #endregion

    #region Singleton support
    /// <summary>
    /// Set in Start, and null before it runs.
    /// </summary>
    private static MenuNavigationController instance;
    #endregion

    #region UI references
    public Button backButton;
    public GameObject seasonProgressBar;
    public GameObject friendsButton;

    [SerializeField]
    private GameObject questsButton;

    [SerializeField]
    private GameObject topBar;

    [SerializeField]
    private Image backgroundImage;
    #endregion

    #region Members
    /// <summary>
    /// Target screen for NavigateBack, set by SetBackButton.
    /// </summary>
    private MenuScreens backButtonScreen;
    private MenuScreenController activeMenuScreen;
    private System.Collections.Generic.Dictionary<MenuScreens, MenuScreenController> screenControllers;
    /// <summary>
    /// True when customization was reached from the store, so going back returns to store items
    /// rather than loadout customization.
    /// </summary>
    bool storeLoadout;

    /// <summary>
    /// Set when the ability loadout was opened from a game, so the next NavigateToLoadout also
    /// calls ShowMenu(false) and ShowVersusEndDialog.
    /// </summary>
    private bool gameAbilityLoadout;
    #endregion

    /// <summary>
    /// These override the per-screen flags, keeping the element hidden from the next ChangeScreen
    /// onward.
    /// </summary>
    public bool HardDisableFriendsButton { get; set; }
    public bool HardDisableQuestsButon { get; set; }
    public bool HardDisableSeasonProgress { get; set; }

    #region MonoBehaviour methods
    private void Start()
    {
        instance = this;

        screenControllers = new System.Collections.Generic.Dictionary<MenuScreens, MenuScreenController>();

        var screens = GetComponentsInChildren<MenuScreenController>(true);
        foreach (var screenController in screens)
        {
            screenController.gameObject.SetActive(false);
            // Dictionary.Add throws if two children declare the same screen.
            screenControllers.Add(screenController.screen, screenController);
        }

        ChangeScreen(MenuScreens.MainMenu);
    }
    #endregion

    public static MenuNavigationController Instance
    {
        get { return instance; }
    }

    public void ChangeScreen(MenuScreens screen)
    {
        if (activeMenuScreen != null)
        {
            activeMenuScreen.onLeave.Invoke();

            if (activeMenuScreen.menuAnimator != null)
            {
                // An animated screen stays active so its Hide animation can play, and only screens
                // without an animator are deactivated here.
                activeMenuScreen.menuAnimator.SetTrigger(MENUANIMATION_HIDE);
            }
            else
            {
                activeMenuScreen.gameObject.SetActive(false);
            }
        }

        // A screen with no controller child throws KeyNotFoundException.
        activeMenuScreen = screenControllers[screen];
        activeMenuScreen.gameObject.SetActive(true);

        topBar.SetActive(activeMenuScreen.showTopBar);
        seasonProgressBar.SetActive(activeMenuScreen.showSeasonBar && !HardDisableSeasonProgress);
        friendsButton.SetActive(activeMenuScreen.showFriends && !HardDisableFriendsButton);
        questsButton.SetActive(activeMenuScreen.showQuests && !HardDisableQuestsButon);
        backgroundImage.enabled = activeMenuScreen.showBackground;

        PlayerCamera.Instance.NavigateCameraToSet(activeMenuScreen.cameraSet);

        // onNavigate fires after the flags and camera are applied and before the Show trigger.
        activeMenuScreen.onNavigate.Invoke();

        if (activeMenuScreen.menuAnimator != null)
        {
            activeMenuScreen.menuAnimator.SetTrigger(MENUANIMATION_SHOW);
        }
    }

    public bool IsActive(MenuScreens menuScreen)
    {
        return activeMenuScreen.screen == menuScreen;
    }

    #region Back button
    void DisableBackButton()
    {
        backButton.gameObject.SetActive(false);
    }

    void SetBackButton(MenuScreens screen)
    {
        backButton.gameObject.SetActive(true);
        backButtonScreen = screen;
    }
    #endregion

    #region Menu navigation methods
    public void NavigateToMainMenu()
    {
        GuiGameController.ShowNews();
        DisableBackButton();
        ChangeScreen(MenuScreens.MainMenu);
    }

    public void NavigateToPlayMenu()
    {
        GuiGameController.ShowNews();
        SetBackButton(MenuScreens.MainMenu);
        ChangeScreen(MenuScreens.PlayMenu);
    }

    public void NavigateToPrivateMatchLoadout()

    {
        SetBackButton(MenuScreens.PlayMenu);
        ChangeScreen(MenuScreens.Loadout);
        // The game type is set after the switch, so onNavigate handlers on the loadout screen
        // still see the previous type.
        GameManager.CurrentGameType = GameManager.GameType.Private;

        GUILoadoutController loadoutMenu = activeMenuScreen.GetComponent<GUILoadoutController>();
        GUILoadoutController.isTrainingLoadout = false;
        loadoutMenu.trainingButton.gameObject.SetActive(false);
        loadoutMenu.rankedButton.gameObject.SetActive(false);
        loadoutMenu.privateMatchButton.gameObject.SetActive(true);
        loadoutMenu.Initialize();
    }

    public void NavigateToLoadout(bool isTraining)
    {
        SetBackButton(MenuScreens.PlayMenu);
        ChangeScreen(MenuScreens.Loadout);
        // True gives Solo and false gives Ranked.
        GameManager.CurrentGameType = isTraining ? GameManager.GameType.Solo : GameManager.GameType.Ranked;

        GUILoadoutController loadoutMenu = activeMenuScreen.GetComponent<GUILoadoutController>();
        // This flag is set on the type and is not per instance.
        GUILoadoutController.isTrainingLoadout = isTraining;
        loadoutMenu.trainingButton.gameObject.SetActive(isTraining);
        loadoutMenu.rankedButton.gameObject.SetActive(!isTraining);
        loadoutMenu.privateMatchButton.gameObject.SetActive(false);
        loadoutMenu.Initialize();
    }

    public void NavigateToLoadout()
    {
        if(gameAbilityLoadout)
        {
            gameAbilityLoadout = false;

            GUIMenuController.Instance.ShowMenu(false);
            GuiGameController.Instance.ShowVersusEndDialog();
            SetBackButton(MenuScreens.PlayMenu);
            ChangeScreen(MenuScreens.Loadout);
        }
        else
        {
            SetBackButton(MenuScreens.PlayMenu);
            ChangeScreen(MenuScreens.Loadout);
        }
    }

    public void NavigateToAbilityLoadout()
    {
        // Opening normally clears any pending from-game flag.
        gameAbilityLoadout = false;
        SetBackButton(MenuScreens.Loadout);
        ChangeScreen(MenuScreens.AbilityLoadout);
    }

    public void NavigateToAbilityLoadoutFromGame()
    {
        gameAbilityLoadout = true;
        SetBackButton(MenuScreens.Loadout);
        ChangeScreen(MenuScreens.AbilityLoadout);
    }

    public void NavigateToLeaderBoard()
    {
        SetBackButton(MenuScreens.PlayMenu);
        ChangeScreen(MenuScreens.LeaderBoard);
    }

    public void NavigateToSettingsMenu()
    {
        SetBackButton(MenuScreens.MainMenu);
        ChangeScreen(MenuScreens.SettingsMenu);
    }

    public void NavigateToCustomizationLoadoutMenu()
    {
        storeLoadout = false;
        SetBackButton(MenuScreens.Loadout);
        ChangeScreen(MenuScreens.CustomizationLoadout);
    }

    public void NavigateToStoreItemsMenu()
    {
        storeLoadout = true;
        SetBackButton(MenuScreens.StoreMenu);
        ChangeScreen(MenuScreens.CustomizationLoadout);
    }

    public void NavigateToCustomizationItemLoadoutMenu(string type)
    {
        var menu = screenControllers[MenuScreens.CustomizationLoadoutItem].GetComponent<GUILoadoutCustomizationItemMenu>();
        // The parse ignores case, and an unknown name throws ArgumentException.
        menu.LoadItems((ItemDescriptor.ItemType)System.Enum.Parse(typeof(ItemDescriptor.ItemType), type, true));
        SetBackButton(MenuScreens.CustomizationLoadout);
        ChangeScreen(MenuScreens.CustomizationLoadoutItem);
    }

    //items without going into player aestetic menu
    public void NavigateToCustomizationItemLoadoutMenu(ItemDescriptor item)
    {
        var menu = screenControllers[MenuScreens.CustomizationLoadoutItem].GetComponent<GUILoadoutCustomizationItemMenu>();
        menu.LoadItems(item.Type);
        menu.SelectedItem(item.ItemId);
        // Back leads to the store, not to the customization screen.
        SetBackButton(MenuScreens.StoreMenu);
        ChangeScreen(MenuScreens.CustomizationLoadoutItem);
        PlayerCamera.Instance.SkipCameraNaviateAnimation();
    }

    public void NavigateToStoreMenu()
    {
        SetBackButton(MenuScreens.MainMenu);
        ChangeScreen(MenuScreens.StoreMenu);
    }

    public void NavigateToPickBanMenu()
    {
        var menu = screenControllers[MenuScreens.PickBanMenu].GetComponent<GUIPickBanMenuController>();
        // The menu is initialized before it becomes active.
        menu.InitializePickBanMenu();
        SetBackButton(MenuScreens.MainMenu);
        ChangeScreen(MenuScreens.PickBanMenu);
    }

    public void NavigateToRankPathMenu()
    {
        // Back returns to whichever screen was open.
        SetBackButton(activeMenuScreen.screen);
        ChangeScreen(MenuScreens.RankPathMenu);
    }

    public void NavigateToSeasonTournamentMenu()
    {
        SetBackButton(MenuScreens.MainMenu);
        ChangeScreen(MenuScreens.SeasonTournament);
    }

    public void NavigateToSeasonTournamentHallOfFameMenu()
    {
        SetBackButton(MenuScreens.SeasonTournament);
        ChangeScreen(MenuScreens.SeasonTournamentHallOfFame);
    }

    public void NavigateToSeasonTournamentNextMenu()
    {
        SetBackButton(MenuScreens.SeasonTournament);
        ChangeScreen(MenuScreens.SeasonTournamentNext);
    }


    public void NavigateBack()
    {
        // Only the listed targets are restored, and any other falls back to the main menu: opening
        // the rank path from LeaderBoard, then going back, lands on the main menu.
        switch (backButtonScreen)
        {
            case MenuScreens.MainMenu:
                NavigateToMainMenu();
                break;
            case MenuScreens.PlayMenu:
                NavigateToPlayMenu();
                break;
            case MenuScreens.Loadout:
                NavigateToLoadout();
                break;
            case MenuScreens.CustomizationLoadout:
                // Reuses the remembered path so the customization screen keeps the same back
                // target.
                if (storeLoadout)
                    NavigateToStoreItemsMenu();
                else
                    NavigateToCustomizationLoadoutMenu();
                break;
            case MenuScreens.StoreMenu:
                NavigateToStoreMenu();
                break;
            case MenuScreens.SeasonTournament:
                NavigateToSeasonTournamentMenu();
                break;
            default:
                NavigateToMainMenu();
                break;
        }
    }
    #endregion
}
