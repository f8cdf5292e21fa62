/*
 * Drives the loadout screen in one of two modes chosen by the static isTrainingLoadout. Each
 * FixedUpdate copies that mode's abilities from user data into the static fields and icons. In
 * versus mode it also raises at most one blocking dialog at a time, for an unverified email, a
 * session on another device or a countdown. It then refreshes the region label and status text.
 * Update enables the play buttons and hides the connecting indicator only when Photon has joined a
 * lobby and AzureServiceManager has no queue in progress. Initialize picks which panels are
 * visible for the mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUILoadoutController : MonoBehaviour 
{
    /// <summary>
    /// Stops the same dialog from being reopened on every fixed step; each dialog's callback clears
    /// it again.
    /// </summary>
    private bool dialogShowed = false;

    //General
    public Image abilityIcon1;
    public Image abilityIcon2; 

    public Button trainingButton;
    public Button rankedButton;
    public Button privateMatchButton;
    public Text serverRegionText;

    [SerializeField]
    private GameObject connectingStatusObject;
    [SerializeField]
    private Text statusText;

    [SerializeField]
    private GameObject runStatsContainer;
    [SerializeField]
    private GUILeaderBoardController friendsLeaderBoard;

    [SerializeField]
    private GameObject regionContainer;

    [SerializeField]
    private GameObject replayContainer;
    [SerializeField]
    private Text replayText;
    [SerializeField]
    private Toggle autoreplayToggle;
    
    //Setup 
    public static bool isTrainingLoadout = false;
    public static BaseAbility.AbilityTypes selectedAbility1;
    public static BaseAbility.AbilityTypes selectedAbility2;

    /// <summary>
    /// Runs every physics step, so ability icons follow any change to user data without an explicit
    /// refresh.
    /// </summary>
    void FixedUpdate()
    {
        if (isTrainingLoadout)
        {
            selectedAbility1 = LoggedUser.Current.UserData.TrainingAbility1;
            selectedAbility2 = LoggedUser.Current.UserData.TrainingAbility2;
            abilityIcon1.sprite = AbilityLoadoutManager.Instance[LoggedUser.Current.UserData.TrainingAbility1].abilityIcon;
            abilityIcon2.sprite = AbilityLoadoutManager.Instance[LoggedUser.Current.UserData.TrainingAbility2].abilityIcon;
        }
        else
        {
            // Checks happen in priority order: an unverified email first, then another device,
            // then the countdown.
            if (NetworkManager.Current.IsConnectedOnOtherDevice || !LoggedUser.Current.UserData.EmailVerified || GUICountDialogController.ShowDialog)
            {
                if (!dialogShowed)
                {
                    dialogShowed = true;

                    if (!LoggedUser.Current.UserData.EmailVerified)
                    {
                        GuiGameController.ShowInformationDialog("Not verified", "Your account is not verified yet. We cannot connect you to network with unverified account. Please verify your account first.", delegate()
                        {
                            MenuNavigationController.Instance.NavigateToPlayMenu();
                            GuiGameController.Instance.ShowVerifyEmailDialog(true);
                            dialogShowed = false;
                        });
                    }
                    else if (NetworkManager.Current.IsConnectedOnOtherDevice)
                    {
                        GuiGameController.ShowInformationDialog("Connected on other device", "You are currently connected on other device, please disconnect other device first by going to the settings and click disconnect device.", delegate()
                        {
                            MenuNavigationController.Instance.NavigateToPlayMenu();
                            dialogShowed = false;
                        });
                    }
                    else if (rankedButton.gameObject.activeSelf && GUICountDialogController.ShowDialog)
                    {
                        GuiGameController.Instance.ShowCountdownDialog(delegate()
                        {
                            MenuNavigationController.Instance.NavigateToPlayMenu();
                            dialogShowed = false;
                        });
                    }
                    else
                    {
                        // No dialog was opened, so the flag is cleared at once and the check
                        // repeats next step.
                        dialogShowed = false;
                    }
                }
            }

            selectedAbility1 = LoggedUser.Current.UserData.VsAbility1;
            selectedAbility2 = LoggedUser.Current.UserData.VsAbility2;
            abilityIcon1.sprite = AbilityLoadoutManager.Instance[LoggedUser.Current.UserData.VsAbility1].abilityIcon;
            abilityIcon2.sprite = AbilityLoadoutManager.Instance[LoggedUser.Current.UserData.VsAbility2].abilityIcon;
        }

        serverRegionText.text = PhotonNetworkServers.GetRegionName(Settings.Instance.SettingsData.RegionServer);

        // The status line tells whether user data is still syncing or the game is waiting on the
        // servers.
        if(AzureServiceManager.IsProcessingQueue)
            statusText.text = "Syncing user data...";
        else
            statusText.text = "Connecting to servers...";
    }

    void Update()
    {
        // Ranked and private-match buttons are written only when their state differs from the
        // desired one. The desired state is enabled when the lobby is joined and no queue is
        // processing, so Update does no work on steady frames.
        if((rankedButton.interactable != (PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby && !AzureServiceManager.IsProcessingQueue)) && !isTrainingLoadout)
        {
            rankedButton.interactable = PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby && !AzureServiceManager.IsProcessingQueue;
            privateMatchButton.interactable = PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby && !AzureServiceManager.IsProcessingQueue;
            connectingStatusObject.SetActive(!rankedButton.interactable);
        }
        else if (isTrainingLoadout && (trainingButton.interactable != !AzureServiceManager.IsProcessingQueue))
        {
            trainingButton.interactable = !AzureServiceManager.IsProcessingQueue;
            connectingStatusObject.SetActive(!trainingButton.interactable);
        }
    }

    /// <summary>
    /// The replay panel starts hidden and is shown only in versus mode on debug builds. Its
    /// autoreplay toggle is usable only when at least one record exists. Training mode also starts
    /// the friends leaderboard load and shows run stats.
    /// </summary>
    public void Initialize()
    {
        replayContainer.SetActive(false);

        if (isTrainingLoadout)
        {
            regionContainer.SetActive(false);
            friendsLeaderBoard.LoadLeaderBoard();
            runStatsContainer.gameObject.SetActive(true);
        }
        else
        {
            regionContainer.SetActive(true);
            runStatsContainer.gameObject.SetActive(false);

            if (Debug.isDebugBuild)
            {
                var replayCount = AutoplayManager.Instance.ActiveGameRecordsCount;
                replayText.text = string.Format("Autoplay ({0} available)", replayCount);
                replayContainer.SetActive(true);
                autoreplayToggle.interactable = replayCount > 0;
            }
        }
    }

    /// <summary>
    /// Reads user data directly rather than the static fields, so it holds even before FixedUpdate
    /// has run.
    /// </summary>
    public static bool IsAbilitySelected(BaseAbility.AbilityTypes type)
    {
        if (isTrainingLoadout)
        {
            return type == LoggedUser.Current.UserData.TrainingAbility1 || type == LoggedUser.Current.UserData.TrainingAbility2;
        }
        else
        {
            return type == LoggedUser.Current.UserData.VsAbility1 || type == LoggedUser.Current.UserData.VsAbility2;
        }
    }

    /// <summary>
    /// These toggle callbacks act only when turned on, switching AutoplayManager to the matching
    /// mode.
    /// </summary>
    public void ManualToggle(bool value)
    {
        if (value)
            AutoplayManager.Instance.ManualMode();
    }

    public void RecordToggle(bool value)
    {
        if(value)
            AutoplayManager.Instance.RecordMode();      
    }

    public void AutoplayToggle(bool value)
    {
        if(value)
            AutoplayManager.Instance.AutoplayMode();  
    }
}
