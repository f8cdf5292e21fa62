using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using static Notifications;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Gui game controller.
/// 
/// Use this class to control all actions from UI.
/// </summary>
public class GuiGameController : MonoBehaviour
{
    /// <summary>
    /// The instance of GuiGameController.
    /// </summary>
    static GuiGameController instance;
    /// <summary>
    /// The information dialog callback.
    /// </summary>
    InformationDialogCallback informationDialogCallback;
    /// <summary>
    /// The information dialog yes no callback.
    /// </summary>
    InformationDialogYesNoCallback informationDialogYesNoCallback;
    /// <summary>
    /// The coutdown dialog callback.
    /// </summary>
    Action countdownDialogCallback = null;

    /// <summary>
    /// Player camera.
    /// </summary>
    PlayerCamera camera;

    /// <summary>
    /// Connecting text.
    /// </summary>
    Text connectingText;

    /// <summary>
    /// The active dialog.
    /// </summary>
    GUIDialog activeDialog;
    /// <summary>
    /// The previouse dialog.
    /// </summary>
    GUIDialog previouseDialog;

    /// <summary>
    /// The restart cost.
    /// </summary>
    int restartCost;

    /// <summary>
    /// Shows dialog for minor update only once per info screen
    /// </summary>
    bool minorUpdateDialogShown;

    /// <summary>
    /// The action information text animator.
    /// </summary>
    Animation actionInformationTextAnimator;
    /// <summary>
    /// The action information hide corutine.
    /// </summary>
    Coroutine actionInformationHideCorutine;

    public Vector2 spawnPosition;
    public float fadeInTime;

    /// <summary>
    /// The range bar object.
    /// </summary>
    public GameObject rangeBar;
    /// <summary>
    /// The friends run distance object.
    /// </summary>
    public GameObject friendsRunDistance;

    /// <summary>
    /// The tutorial guide container.
    /// </summary>
    public GameObject tutorialGuideContainer;
    /// <summary>
    /// The tutorial guide resume button.
    /// </summary>
    public GameObject tutorialGuideResumeButton;
    /// <summary>
    /// The tutorial guide text.
    /// </summary>
    public Text tutorialGuideText;

    /// <summary>
    /// The find game button.
    /// </summary>
    public Button findGameButton;

    /// <summary>
    /// The stop finding game button.
    /// </summary>
    public GameObject stopFindingGameButton;

    /// <summary>
    /// The information dialog.
    /// </summary>
    public GUIDialog informationDialog;

    /// <summary>
    /// The pause dialog.
    /// </summary>
    public GUIDialog pauseDialog;
    /// <summary>
    /// The training end dialog.
    /// </summary>
    public GUIDialog trainingEndDialog;
    /// <summary>
    /// The finding game dialog.
    /// </summary>
    public GUIDialog findingGameDialog;
    /// <summary>
    /// The signin dialog.
    /// </summary>
    public GUIDialog signinDialog;
    /// <summary>
    /// The processing dialog.
    /// </summary>
    public GUIDialog processingDialog;
    /// <summary>
    /// The pregame countdown dialog.
    /// </summary>
    public GUIDialog pregameCountdownDialog;
    /// <summary>
    /// The versus end dialog.
    /// </summary>
    public GUIDialog versusEndDialog;
    /// <summary>
    /// The observer versus end dialog.
    /// </summary>
    public GUIDialog observerVersusEndDialog;
    /// <summary>
    /// The change nickname dialog.
    /// </summary>
    public GUIDialog changeNicknameDialog;
    /// <summary>
    /// The sound settings dialog.
    /// </summary>
    public GUIDialog soundSettingsDialog;
    /// <summary>
    /// The feedback dialog.
    /// </summary>
    public GUIDialog feedbackDialog;
    /// <summary>
    /// The friends dialog.
    /// </summary>
    public GUIDialog friendsDialog;
    /// <summary>
    /// The private game dialog.
    /// </summary>
    public GUIDialog privateGameDialog;
    /// <summary>
    /// The create private game dialog.
    /// </summary>
    public GUIDialog createPrivateGameDialog;
    /// <summary>
    /// The select region dialog.
    /// </summary>
    public GUIDialog selectRegionDialog;
    /// <summary>
    /// The buy item dialog.
    /// </summary>
    public GUIDialog buyItemDialog;
    /// <summary>
    /// The buy set dialog.
    /// </summary>
    public GUIDialog buySetDialog;
    /// <summary>
    /// The verify email dialog.
    /// </summary>
    public GUIDialog verifyEmailDialog;
    /// <summary>
    /// The tutorial dialog.
    /// </summary>
    public GUIDialog tutorialDialog;
    /// <summary>
    /// The countdown dialog.
    /// </summary>
    public GUIDialog countdownDialog;
    /// <summary>
    /// The private game lobby dialog.
    /// </summary>
    public GUIDialog privateGameLobbyDialog;
    /// <summary>
    /// The redeem voucher dialog.
    /// </summary>
    public GUIDialog redeemVoucherDialog;
    /// <summary>
    /// The new item preview dialog.
    /// </summary>
    public GUIDialog newItemPreviewDialog;
    /// <summary>
    /// The daily quests dialog.
    /// </summary>
    public GUIDialog dailyQuestsDialog;
    /// <summary>
    /// The new add friend dialog.
    /// </summary>
    public GUIDialog addFriendDialog;
    /// <summary>
    /// The news dialog.
    /// </summary>
    public GUIDialog newsDialog;

    /// <summary>
    /// The processing dialog text.
    /// </summary>
    public Text processingDialogText;
    /// <summary>
    /// The processing dialog cancel button.
    /// </summary>
    public Button processingDialogCancelButton;

    /// <summary>
    /// The pause button.
    /// </summary>
    public Button pauseButton;

    /// <summary>
    /// The information dialog title text.
    /// </summary>
    public Text informationDialogTitle;
    /// <summary>
    /// The information dialog text.
    /// </summary>
    public Text informationDialogText;
    /// <summary>
    /// The information dialog OK button.
    /// </summary>
    public GameObject informationDialogOKButton;
    /// <summary>
    /// The information dialog yes no buttons.
    /// </summary>
    public GameObject informationDialogYesNoButtons;

    /// <summary>
    /// The action information text.
    /// </summary>
    public Text actionInformationText;

    /// <summary>
    /// The jump and area button object.
    /// </summary>
    public GameObject jumpAreaButton;

    /// <summary>
    /// The speech character container.
    /// </summary>
    public GameObject speechCharacterContainer;
    /// <summary>
    /// The speech character.
    /// </summary>
    public Character speechCharacter;
    /// <summary>
    /// The speech bubble controller.
    /// </summary>
    public GUIBubbleSpeachController speechBubbleController;

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static GuiGameController Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Gets the restart cost.
    /// </summary>
    /// <value>The restart cost.</value>
    public int RestartCost
    {
        get
        {
            return this.restartCost;
        }
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        // The static instance is only set in Start, not Awake, so any static Show/Hide call made
        // before this object's Start runs dereferences a null instance.
        GuiGameController.instance = this;

        this.camera = FindObjectOfType<PlayerCamera>();
        
        // Takes the first Text under the find-game button, including inactive children; this
        // throws if the button has no Text child at all.
        this.connectingText = this.findGameButton.GetComponentsInChildren<Text>(true)[0];

        this.actionInformationTextAnimator = this.actionInformationText.GetComponent<Animation>();
    }

    /// <summary>
    /// Checks if user is logged in. If no, sign in dialog will be shown.
    /// </summary>
    public void CheckToken()
    {
        if (!LoggedUser.Current.TokenIsValid)
        {
            ShowProcessingDialog("Verifying user...");

			LoggedUser.Current.SyncUserData(result =>
				{
					if (LoggedUser.Current.TokenIsValid) 
					{
						// Goes through HideProcessingDialog(true), so a dialog that was open when
						// the processing dialog appeared is shown again.
						HideProcessingDialog();
					} 
					else 
					{
						// show sign in
						MenuNavigationController.Instance.NavigateToMainMenu();
						ShowSignInDialog(true);
					}
				});
        }
    }

    /// <summary>
    /// Stars the training.
    /// </summary>
    public void StarTraining()
    {
        GameManager.Current.StartSinglePlayerGame();
    }

    /// <summary>
    /// Starts the tutorial game.
    /// </summary>
    public void StartTutorialGame()
    {
        // Abilities and the tutorial generator flag are set before the game starts so the run
        // begins with them.
        GUILoadoutController.selectedAbility1 = BaseAbility.AbilityTypes.Defence1;
        GUILoadoutController.selectedAbility2 = BaseAbility.AbilityTypes.Speed1;

        MapGenerator.Instance.enableTutorialGenerator = true;

		// The tutorial player must exist before the game starts, and MyPlayer must exist before
		// the follow settings below. The casts throw if its controller is not an
		// AIPlayerController.
		GameManager.Current.CreateTutorialPlayer ();
        GameManager.Current.StartSinglePlayerGame();

        ((AIPlayerController)GameManager.Current.TutotrialPlayer.PlayerController).FollowTransform =  GameManager.MyPlayer.gameObject.transform;
        ((AIPlayerController)GameManager.Current.TutotrialPlayer.PlayerController).FollowDistance = 3.0f;
        ((AIPlayerController)GameManager.Current.TutotrialPlayer.PlayerController).FollowType = AIPlayerController.FollowDistanceType.Lead;
    }

    /// <summary>
    /// Starts the tutorial.
    /// </summary>
    public void StartTutorial()
    {
        ShowSignInDialog(false);
        LoggedUser.Current.UserData.TutorialActive = true;
        LoggedUser.Current.UserData.TutorialStep = 0;
        GameTutorialManager.Instance.InitializeTutorial();
    }

    /// <summary>
    /// Finds the game.
    /// </summary>
    public void FindGame()
    {
        // The dialog and the search only run inside the Attempt callback, so nothing is shown if
        // the attempt never calls it.
        FRACHManager.Attempt("rankedMatch", () => {
            ShowDialog(findingGameDialog);
            GameManager.FindGame();
        });
    }

    /// <summary>
    /// Cancels the finding.
    /// </summary>
    public void CancelFinding()
    {
        // Cancelling only acts while joined; in any other connection state the finding dialog
        // stays open and nothing is left.
        if(PhotonNetwork.connectionStateDetailed == PeerState.Joined)
        {
            this.HideDialog(this.findingGameDialog);
            GameManager.LeaveGame();
        }
    }

    /// <summary>
    /// Leaves the game.
    /// </summary>
    public void LeaveGame()
    {
        GameManager.LeaveGame();
    }

    /// <summary>
    /// Hides the finding dialog.
    /// </summary>
    public void HideFindingDialog()
    {
        this.HideDialog(this.findingGameDialog);
    }

    /// <summary>
    /// Resets the game.
    /// </summary>
    public void ResetGame()
    {
        FRACHManager.Attempt(null, () => GuiGameController.RestartGame(false));
    }

    /// <summary>
    /// Games from last checkpoint.
    /// </summary>
    public void FromLastCheckpoint()
    {
        // Readiness is read before Attempt runs, so the free flag reflects the state at click time
        // rather than after the attempt.
        bool isReady = FRACHManager.IsReady("checkPointReward");
        FRACHManager.Attempt("checkPointReward", () => GuiGameController.RestartGame(true, isReady));
    }

    /// <summary>
    /// Pauses the game.
    /// </summary>
    /// <param name="pause">If set to <c>true</c> pause.</param>
    public void PauseGame(bool pause)
    {
        if (pause) {
            ShowDialog (this.pauseDialog);
        } else {
            HideDialog (this.pauseDialog);
        }
        // The paused flag is set after the dialog change, for both pause and resume.
        GameManager.GamePaused = pause;
    }

    /// <summary>
    /// Ends the training game.
    /// </summary>
    public void EndTrainingGame()
    {
        GameManager.Current.EndTrainingGame();
        MapGenerator.Instance.enableTutorialGenerator = false;
    }

    /// <summary>
    /// Restarts the game.
    /// </summary>
    /// <param name="fromLastCheckpoint">If set to <c>true</c> from last checkpoint.</param>
    public static void RestartGame(bool fromLastCheckpoint)
    {
        RestartGame(fromLastCheckpoint, false);
    }

    /// <summary>
    /// Restarts the game.
    /// </summary>
    /// <param name="fromLastCheckpoint">If set to <c>true</c> from last checkpoint.</param>
    /// <param name="freeRestart">If set to <c>true</c> the restart costs nothing.</param>
    public static void RestartGame(bool fromLastCheckpoint, bool freeRestart)
    {
        GUIMenuController.Instance.PlayGameBackground ();
        // The map generator is disabled for the whole reset and re-enabled at the end.
        MapGenerator.DisableMapGenerator = true;
        
        if(GameManager.MyPlayer != null)
        {
            GameManager.MyPlayer.gameObject.SetActive(true);
        }
        
        // This branch dereferences MyPlayer without the null check used above, so a checkpoint
        // restart requires a player.
        if(fromLastCheckpoint)
        {
            // The checkpoint position and time are copied before Reset and written back after it,
            // so a later checkpoint restart still has them.
            Vector3 lastCheckPoint = GameManager.MyPlayer.lastCheckpoint;
            float gameTime = GameManager.MyPlayer.gameTimeCheckpoint;
            instance.camera.Reset(lastCheckPoint);
            GameManager.MyPlayer.Reset();
            GameManager.MyPlayer.lastCheckpoint = lastCheckPoint;
            GameManager.MyPlayer.gameTimeCheckpoint = gameTime;
            GameManager.MyPlayer.SetPosition(lastCheckPoint);
            // The run offset is set to the checkpoint's x so distance continues from there instead
            // of from zero.
            GameManager.MyPlayer.SetRunTotalOffset(lastCheckPoint.x);
            GameManager.CurrentGameCost = (freeRestart ? 0 : instance.restartCost);
            GameManager.Current.gameTime = gameTime;
            
            // The cost still rises after a free restart, so the next paid one costs more.
            instance.restartCost+=2;
        }
        else
        {
            instance.camera.Reset();
            // Only a full restart resets the map and the tutorial player and fades in; a
            // checkpoint restart keeps the generated map.
            MapGenerator.Instance.Reset();

            if (GameManager.MyPlayer != null)
            {
                GameManager.MyPlayer.Reset();
                GameManager.MyPlayer.transform.position = instance.spawnPosition;
            }

            if(GameManager.Current.TutotrialPlayer != null)
            {
                GameManager.Current.TutotrialPlayer.Reset();
                GameManager.Current.TutotrialPlayer.transform.position = instance.spawnPosition;
                // The tutorial generator lays blocks only on request: two up front, at the start and on each restart.
                MapGenerator.Instance.GenerateBlock();
                MapGenerator.Instance.GenerateBlock();
            }

            GameManager.CurrentGameCost = 0;
            GameManager.Current.gameTime = 0;
            // A full restart resets the escalating checkpoint cost to its starting value of 2.
            instance.restartCost = 2;
            FadeOverlay.Instance.FadeIn(instance.fadeInTime);
        }

        MapGenerator.DisableMapGenerator = false;
    }

    /// <summary>
    /// Shows the speech character dialog text.
    /// </summary>
    /// <param name="text">Text.</param>
    /// <param name="showTime">Show time.</param>
    /// <param name="characterItems">Character items.</param>
    public static void ShowSpeechCharacterDialogText(string text, float showTime, string[] characterItems)
    {
        // Unequips everything not in the list, then equips the listed items that are missing, so
        // the character ends up wearing exactly these items. A null array throws.
        instance.speechCharacter.UnequipExcept(characterItems);
        for (int i = 0; i < characterItems.Length; i++)
        {
            if(!instance.speechCharacter.IsItemEquiped(characterItems[i]))
            {
                instance.speechCharacter.EquipItem(characterItems[i]);
            }
        }
        instance.speechCharacterContainer.SetActive(true);
        // The container is hidden again only when the bubble finishes its text.
        instance.speechBubbleController.ShowText(text, showTime, () => { instance.speechCharacterContainer.SetActive(false); });
    }

    /// <summary>
    /// Shows the action information text.
    /// </summary>
    /// <param name="informationText">Information text.</param>
    /// <param name="textColor">Text color.</param>
    public static void ShowActionInformationText(string informationText, Color textColor, float showTime)
    {
        // Stops the pending hide from an earlier message so its timer cannot hide this new text
        // early.
        if(Instance.actionInformationHideCorutine != null)
        {
            Instance.StopCoroutine(Instance.actionInformationHideCorutine);
            Instance.actionInformationHideCorutine = null;
        }

        Instance.actionInformationText.text = informationText;
        Instance.actionInformationText.color = textColor;        
        Instance.actionInformationText.gameObject.SetActive(true);
        // Stop before Play restarts the animation from the beginning when a message arrives during
        // another.
        Instance.actionInformationTextAnimator.Stop();
        Instance.actionInformationTextAnimator.Play();
        Instance.actionInformationHideCorutine = Instance.StartCoroutine(Instance.HideActionInformationTextCorutine(showTime));
    }

    /// <summary>
    /// Hides the action information text in constant time.
    /// </summary>
    /// <returns>The action information text corutine.</returns>
    IEnumerator HideActionInformationTextCorutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        // The handle is cleared before hiding so the next Show does not try to stop a finished
        // coroutine.
        Instance.actionInformationHideCorutine = null;
        Instance.actionInformationText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Informations the dialog close.
    /// </summary>
    public void InformationDialogClose()
    {
        // Hides before invoking the callback, so a dialog the callback opens is not hidden right
        // after.
        HideDialog (this.informationDialog);

        // The callback is not cleared after the call. This field is also written by
        // ShowProcessingDialog, so whichever was set last is the one run here.
        if(informationDialogCallback != null)
        {
            informationDialogCallback();
        }
    }

    /// <summary>
    /// Informations the dialog close.
    /// </summary>
    public void InformationDialogClose(bool yesNoResult)
    {
        HideDialog (this.informationDialog);
        
        if(informationDialogYesNoCallback != null)
        {
            informationDialogYesNoCallback(yesNoResult);
        }
    }

    /// <summary>
    /// Shows the information dialog.
    /// </summary>
    /// <param name="title">Title.</param>
    /// <param name="text">Text.</param>
    /// <param name="callback">Callback.</param>
    public static void ShowInformationDialog(string title, string text, InformationDialogCallback callback)
    {
        instance.informationDialogText.text = text;
        instance.informationDialogTitle.text = title;
        instance.informationDialogCallback = callback;

        // Only one button set is visible: OK for plain information, yes/no for questions.
        instance.informationDialogOKButton.SetActive(true);
        instance.informationDialogYesNoButtons.SetActive(false);

        instance.ShowDialog(instance.informationDialog);
    }

    /// <summary>
    /// Shows the information dialog question.
    /// </summary>
    /// <param name="title">Title.</param>
    /// <param name="text">Text.</param>
    /// <param name="callback">Callback.</param>
    public static void ShowInformationDialogQuestion(string title, string text, InformationDialogYesNoCallback callback)
    {
        instance.informationDialogText.text = text;
        instance.informationDialogTitle.text = title;
        instance.informationDialogYesNoCallback = callback;
        
        instance.informationDialogOKButton.SetActive(false);
        instance.informationDialogYesNoButtons.SetActive(true);

        instance.ShowDialog(instance.informationDialog);
    }

    /// <summary>
    /// Shows the training end dialog.
    /// </summary>
    public static void ShowTrainingEndDialog()
    {
        // Values are set first so the dialog shows the current cost, coins, position and time.
        // Pausing stays off until HideTrainingEndDialog.
        SetTrainingEndDialog();
        instance.ShowDialog(instance.trainingEndDialog);
        instance.pauseButton.enabled = false;
    }

    /// <summary>
    /// Shows the training end dialog.
    /// </summary>
    public static void ShowTrainingEndDialog(float delay)
    {
        // Values and the pause button are set immediately, even though the dialog appears only
        // after the delay.
        SetTrainingEndDialog();
        instance.StartCoroutine(instance.ShowDialogDelayed(instance.trainingEndDialog, delay));
        instance.pauseButton.enabled = false;
    }

    /// <summary>
    /// Sets the training end dialog.
    /// </summary>
    private static void SetTrainingEndDialog()
    {
        GUITrainingEndController endDialog = instance.trainingEndDialog.GetComponent<GUITrainingEndController>();
        // A checkpoint x of exactly 0 is treated as having no checkpoint.
        endDialog.SetValues(GameManager.MyPlayer.lastCheckpoint.x != 0f, instance.restartCost, GameManager.MyPlayer.Brocoins, GameManager.MyPlayer.transform.position.x, GameManager.Current.gameTime);
    }

    /// <summary>
    /// Hides the training end dialog.
    /// </summary>
    public void HideTrainingEndDialog()
    {
        HideDialog (instance.trainingEndDialog);
        instance.pauseButton.enabled = true;
    }

    public void HideAllDialogs()
    {
        // Hides both the active and the remembered dialog. previouseDialog keeps its reference, so
        // a later HideProcessingDialog(true) can show it again.
        if(activeDialog != null)
        {
            this.HideDialog(activeDialog);
        }

        if(previouseDialog != null)
        {
            this.HideDialog(previouseDialog);
        }
    }

    /// <summary>
    /// Hides the dialog.
    /// </summary>
    /// <param name="dialog">Dialog.</param>
    private void HideDialog(GUIDialog dialog)
    {
        // Any dialog is deactivated, but only the active one has its animation reset and clears
        // activeDialog; hiding another leaves activeDialog as it is.
        dialog.gameObject.SetActive(false);

        if(activeDialog == dialog)
        {
            dialog.ResetAnimation();
            activeDialog = null;
        }
    }

    /// <summary>
    /// Shows the dialog.
    /// </summary>
    /// <param name="dialog">Dialog.</param>
    private void ShowDialog(GUIDialog dialog)
    {
        // Only one dialog is shown at a time. Replacing a visible one makes the new dialog skip
        // its opening animation, and this includes re-showing the same dialog.
        if(activeDialog != null && activeDialog.gameObject.activeSelf)
        {
            HideDialog(activeDialog);
            dialog.SkipAnimation();
        }

        dialog.gameObject.SetActive(true);
        this.activeDialog = dialog;
    }

    /// <summary>
    /// Shows the dialog delayed.
    /// </summary>
    /// <returns>The dialog delayed.</returns>
    /// <param name="dialog">Dialog.</param>
    /// <param name="delay">Delay.</param>
    private IEnumerator ShowDialogDelayed(GUIDialog dialog, float delay)
    {
        yield return new WaitForSeconds(delay);
        // After the delay this replaces whatever dialog is active by then.
        ShowDialog(dialog);
    }
    
    /// <summary>
    /// Shows sign in.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowSignIn(bool show)
    {
        if(show)
        {
            instance.ShowDialog(instance.signinDialog);
        }
        else
        {
            instance.HideDialog(instance.signinDialog);
        }
    }

    /// <summary>
    /// Shows the sign in dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public static void ShowSignInDialog(bool show)
    {
        if(show)
        {
            instance.ShowDialog(instance.signinDialog);
        }
        else
        {
            instance.HideDialog(instance.signinDialog);
        }
    }

    /// <summary>
    /// Shows the processing dialog.
    /// </summary>
    /// <param name="text">Text.</param>
    public static void ShowProcessingDialog(string text)
    {
        ShowProcessingDialog (text, null);
    }

    /// <summary>
    /// Shows the processing dialog.
    /// </summary>
    /// <param name="text">Text.</param>
    public static void ShowProcessingDialog(string text, InformationDialogCallback callback)
    {
        Debug.Log("Show processing:" + text);
        // The cancel button appears only when there is a callback. A null callback leaves the
        // earlier informationDialogCallback in place.
        if(callback != null)
        {
            instance.informationDialogCallback = callback;
            instance.processingDialogCancelButton.gameObject.SetActive(true);
        }
        else
        {
            instance.processingDialogCancelButton.gameObject.SetActive(false);
        }

        instance.processingDialogText.text = text;
        // Remembers the dialog underneath so it can be restored. The processing dialog itself is
        // never remembered, or hiding it would reopen it.
        if(instance.activeDialog != null && instance.activeDialog != instance.processingDialog)
        {
            //return active dialog when processing dialog is closed.
            instance.previouseDialog = instance.activeDialog;
        }

        instance.ShowDialog(instance.processingDialog);
    }

    /// <summary>
    /// Cancels the processing dialog.
    /// </summary>
    public void CancelProcessingDialog()
    {
        HideProcessingDialog();
        if(informationDialogCallback != null)
        {
            informationDialogCallback.Invoke();
        }
    }

    /// <summary>
    /// Hides the processing dialog.
    /// </summary>
    public static void HideProcessingDialog()
    {
        HideProcessingDialog(true);
    }

    /// <summary>
    /// Hides the processing dialog.
    /// </summary>
    public static void HideProcessingDialog(bool showPreviouseDialog)
    {
        // When restoring, ShowDialog replaces the processing dialog with the previous one.
        // Otherwise the remembered dialog is forgotten and the processing dialog is simply hidden.
        if(instance.previouseDialog != null && showPreviouseDialog)
        {
            instance.ShowDialog(instance.previouseDialog);
            instance.previouseDialog = null;
        }
        else
        {
            instance.previouseDialog = null;
            instance.HideDialog(instance.processingDialog);
        }
    }

    /// <summary>
    /// Shows the pregame countdown dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public static void ShowPregameCountdownDialog(bool show)
    {
        GUIPreGameCountdownController dialog = instance.pregameCountdownDialog.GetComponent<GUIPreGameCountdownController>();
        if(show)
        {
            // Initialize runs before the dialog appears, and Deinitialize only after it is hidden.
            dialog.Initialize();
            instance.ShowDialog(instance.pregameCountdownDialog);
        }
        else
        {
            instance.HideDialog(instance.pregameCountdownDialog);
            dialog.Deinitialize();
        }
    }

    /// <summary>
    /// Shows the versus end dialog.
    /// </summary>
    public static void ShowVersusEndDialog(GameManager.GameType gameType, bool win, string opponetName, int opponentRank, float distance, float time)
    {
        GUIVersusEndController dialog = instance.versusEndDialog.GetComponent<GUIVersusEndController>();
        dialog.SetValues(win, opponetName, opponentRank, distance, time);
        // Only ranked versus games offer a new match and change rank. Every other type offers a
        // rematch and leaves rank alone.
        if(gameType == GameManager.GameType.Ranked)
        {
            dialog.findMatchButton.gameObject.SetActive(true);
            dialog.rematchButton.gameObject.SetActive(false);
            instance.ShowDialog(instance.versusEndDialog);
            // The rank animation is triggered after the dialog is shown.
            if(win)
            {
                dialog.rankController.AddRank();
            }
            else
            {
                // A loss at a rank checkpoint only refreshes the shown value instead of removing
                // rank.
                if(LoggedUser.Current.RankPath.IsRankCheckpoint(LoggedUser.Current.UserData.PlayerRank))
                {
                    dialog.rankController.UpdateRankValue();
                }
                else
                {
                    dialog.rankController.RemoveRank();
                }
            }
        }
        else
        {
            dialog.rematchButtonText.text = "Request rematch";
            dialog.findMatchButton.gameObject.SetActive(false);
            dialog.rematchButton.gameObject.SetActive(true);
            instance.ShowDialog(instance.versusEndDialog);
        }
    }

    /// <summary>
    /// Shows the versus end dialog.
    /// </summary>
    public void ShowVersusEndDialog()
    {
        this.ShowDialog(this.versusEndDialog);
    }
    
    /// <summary>
    /// Hides the versus end dialog.
    /// </summary>
    public void HideVersusEndDialog()
    {
        this.HideDialog(this.versusEndDialog);
    }

    /// <summary>
    /// Shows the observer versus end dialog.
    /// </summary>
    /// <param name="winnerName">Winner name.</param>
    /// <param name="winnerWinCount">Winner win count.</param>
    /// <param name="looserName">Looser name.</param>
    /// <param name="loserWinCount">Loser win count.</param>
    /// <param name="time">Time.</param>
    /// <param name="distance">Distance.</param>
    public static void ShowObserverVersusEndDialog(string winnerName, Color winnerColor, int winnerWinCount, string looserName, Color looserColor, int loserWinCount, float time, float distance)
    {
        GUIObserverVersusEndDialogController dialog = instance.observerVersusEndDialog.GetComponent<GUIObserverVersusEndDialogController>();
        dialog.SetValues(winnerName, winnerColor, winnerWinCount, looserName, looserColor, loserWinCount, time, distance);
        instance.ShowDialog(instance.observerVersusEndDialog);
    }

    /// <summary>
    /// Hides the observer versus end dialog.
    /// </summary>
    public void HideObserverVersusEndDialog()
    {
        this.HideDialog(this.observerVersusEndDialog);
    }

    /// <summary>
    /// Shows the change nickname dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowChangeNicknameDialog(bool show)
    {
        if(show)
        {
            instance.ShowDialog(instance.changeNicknameDialog);
        }
        else
        {
            instance.HideDialog(instance.changeNicknameDialog);
        }
    }

    /// <summary>
    /// Shows the sound settings dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowSoundSettingsDialog(bool show)
    {
        if(show)
        {
            // Closing reopens the dialog that was active on open, then clears it, as the daily
            // quests dialog does.
            this.previouseDialog = this.activeDialog;
            ShowDialog(soundSettingsDialog);
        }
        else
        {
            if(this.previouseDialog != null)
            {
                ShowDialog(previouseDialog);
                this.previouseDialog = null;
            }
            else
            {
                HideDialog(soundSettingsDialog);
            }
        }
    }

    /// <summary>
    /// Shows the feedback dialog.
    /// </summary>
    public void ShowFeedbackDialog()
    {  
        // With a dialog open, returning from feedback reopens it. With none, returning just hides
        // feedback.
        if(this.activeDialog != null)
        {
            this.previouseDialog = this.activeDialog;

            feedbackDialog.GetComponent<GUIFeedbackDialogController>().SetReturnCallback(() =>
                {
                    this.ShowDialog(this.previouseDialog);
                    this.previouseDialog = null;
                });
        }
        else
        {
            feedbackDialog.GetComponent<GUIFeedbackDialogController>().SetReturnCallback(() =>
            {
                this.HideDialog(this.feedbackDialog);
            });
        }

        ShowDialog(feedbackDialog);
    }

    /// <summary>
    /// Shows the friends dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowFriendsDialog(bool show)
    {
        if(show)
        {
            instance.ShowDialog(instance.friendsDialog);

            // Friends are refreshed only when a friends list exists, after the dialog is shown.
            if(LoggedUser.Current.Friends != null)
            {
                LoggedUser.Current.Friends.RefreshFriends();
            }
        }
        else
        {
            instance.HideDialog(instance.friendsDialog);
        }
    }

    /// <summary>
    /// Shows the private game dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowPrivateGameDialog(bool show)
    {
        if(show)
        {
            // The room list is refreshed before the dialog is shown.
            instance.privateGameDialog.GetComponent<GUIGameListController>().OnReceivedRoomListUpdate();
            instance.ShowDialog(instance.privateGameDialog);
        }
        else
        {
            instance.HideDialog(instance.privateGameDialog);
        }
    }

    /// <summary>
    /// Shows the create private game dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowCreatePrivateGameDialog(bool show, GameManager.GameMode mode)
    {
        // The mode is initialized even when show is false.
        instance.createPrivateGameDialog.GetComponent<GUIPrivateGameDialogController>().Initialize(mode);
        ShowCreatePrivateGameDialog (show);
    }

    /// <summary>
    /// Shows the create private game dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowCreatePrivateGameDialog(bool show)
    {
        if (show)
        {
            instance.ShowDialog (instance.createPrivateGameDialog);
        }
        else
        {
            instance.HideDialog (instance.createPrivateGameDialog);
        }
    }

    /// <summary>
    /// Shows the select region dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowSelectRegionDialog(bool show)
    {
        if(show)
        {
            instance.selectRegionDialog.GetComponent<GUISelectRegionDialogController>().Initialize();
            instance.ShowDialog(instance.selectRegionDialog);
        }
        else
        {
            instance.HideDialog(instance.selectRegionDialog);
        }
    }

    /// <summary>
    /// Shows the verify email dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowVerifyEmailDialog(bool show)
    {
        if(show)
        {
            instance.ShowDialog(instance.verifyEmailDialog);
        }
        else
        {
            instance.HideDialog(instance.verifyEmailDialog);
        }
    }
    
    /// <summary>
    /// Shows the buy item dialog.
    /// </summary>
    /// <param name="storeId">Store identifier.</param>
    /// <param name="callback">Callback.</param>
    public static void ShowBuyItemDialog(string storeId, Action<TransactionContext> callback)
    {
        instance.buyItemDialog.GetComponent<GUIBuyItemDialogController>().SetItemToBuy(storeId, callback);
        
        instance.ShowDialog(instance.buyItemDialog);
    }

    /// <summary>
    /// Disconnects the device.
    /// </summary>
    public void DisconnectDevice()
    {
        GuiGameController.ShowProcessingDialog ("Disconnecting device...");
        
        // HideProcessingDialog(false) runs in the callback so no earlier dialog is restored over
        // the error message or the offline state.
        AzureServiceManager.DisconnectDevice(LoggedUser.Current.UserData.LoginToken, (result) => {
            HideProcessingDialog (false);
            if(result.HasError)
            {
                ShowInformationDialog("Error", "System could not disconnect device. This might be due to lost connection during process.", null);
            } else {
                NetworkManager.Current.GoOffline();
            }
        });
    }

    /// <summary>
    /// Hides the buy item dialog.
    /// </summary>
    public void HideBuyItemDialog()
    {
        instance.HideDialog(this.buyItemDialog);
    }

    /// <summary>
    /// Shows the buy set dialog.
    /// </summary>
    /// <param name="setId">Set identifier.</param>
    /// <param name="callback">Callback.</param>
    public static void ShowBuySetDialog(string setId, Action<TransactionContext> callback)
    {
        instance.buySetDialog.GetComponent<GUIBuySetDialogController>().SetSetToBuy(setId, callback);

        instance.ShowDialog(instance.buySetDialog);
    }

    /// <summary>
    /// Hides the buy set dialog.
    /// </summary>
    public void HideBuySetDialog()
    {
        instance.HideDialog(this.buySetDialog);
    }

    /// <summary>
    /// Shows the tutorial dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowTutorialDialog(bool show)
    {
        if(show)
        {
            instance.ShowDialog(instance.tutorialDialog);
        }
        else
        {
            instance.HideDialog(instance.tutorialDialog);
        }
    }

    /// <summary>
    /// Shows the countdown dialog.
    /// </summary>
    /// <param name="callback">Callback.</param>
    public void ShowCountdownDialog(Action callback)
    {
        this.countdownDialogCallback = callback;
        ShowCountdownDialog(true);
    }

    /// <summary>
    /// Shows the countdown dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowCountdownDialog(bool show)
    {
        if(show)
        {
            instance.ShowDialog(instance.countdownDialog);
        }
        else
        {
            instance.HideDialog(instance.countdownDialog);
        }
    }

    /// <summary>
    /// Closes the countdown dialog.
    /// 
    /// Calls callback.
    /// </summary>
    public void CloseCountdownDialog()
    {
        if(this.countdownDialogCallback != null)
        {
            // The callback runs once and is then cleared; the dialog is hidden only after it has
            // run.
            this.countdownDialogCallback();
            this.countdownDialogCallback = null;
        }

        ShowCountdownDialog(false);
    }
    
    /// <summary>
    /// Shows the private game lobby dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowPrivateGameLobbyDialog(bool show)
    {
        if(show)
        {
            instance.ShowDialog(instance.privateGameLobbyDialog);
        }
        else
        {
            instance.HideDialog(instance.privateGameLobbyDialog);
        }
    }

    /// <summary>
    /// Shows the redeem voucher dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowRedeemVoucherDialog(bool show)
    {
        if(show)
        {
            instance.ShowDialog(instance.redeemVoucherDialog);
        }
        else
        {
            instance.HideDialog(instance.redeemVoucherDialog);
        }
    }

    /// <summary>
    /// Shows the daily quests dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowDailyQuestsDialog(bool show)
    {
        if(show)
        {
            // Remembers the open dialog so closing quests returns to it, then clears it.
            this.previouseDialog = this.activeDialog;
            
            GUIDailyQuestDialogController dialog = instance.dailyQuestsDialog.GetComponent<GUIDailyQuestDialogController>();
            dialog.Initialize();

            instance.ShowDialog(instance.dailyQuestsDialog);
        }
        else
        {
            if(instance.previouseDialog != null)
            {
                instance.ShowDialog(instance.previouseDialog);
                instance.previouseDialog = null;
            }
            else
            {
                instance.HideDialog(instance.dailyQuestsDialog);
            }
        }
    }

    /// <summary>
    /// Shows the new add friend dialog.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowAddFriendDialog(bool show)
    {
        if(show)
        {
            instance.ShowDialog(instance.addFriendDialog);
        }
        else
        {
            instance.HideDialog(instance.addFriendDialog);
        }
    }

    /// <summary>
    /// Shows the new item preview dialog.
    /// </summary>
    /// <param name="previewItems">Preview items.</param>
    public static void ShowNewItemPreviewDialog(PreviewItem[] previewItems)
    {
        ShowNewItemPreviewDialog(previewItems, null, 0f);
    }

    /// <summary>
    /// Shows the new item preview dialog.
    /// </summary>
    /// <param name="previewItems">Preview items.</param>
    public static void ShowNewItemPreviewDialog(PreviewItem[] previewItems, Action closeCallback, float showDelay)
    {
        GUINewItemPreviewDialogController dialog = instance.newItemPreviewDialog.GetComponent<GUINewItemPreviewDialogController>();
        // The dialog is initialized immediately, even when showing it is delayed. A delay of 0 or
        // less shows it at once.
        dialog.Initialize(previewItems, closeCallback);

        if(showDelay > 0f)
        {
            instance.StartCoroutine(instance.ShowDialogDelayed(instance.newItemPreviewDialog, showDelay));
        }
        else
        {
            instance.ShowDialog(instance.newItemPreviewDialog);
        }
    }

    /// <summary>
    /// Hides the new item preview dialog.
    /// </summary>
    public void HideNewItemPreviewDialog()
    {
        instance.HideDialog(instance.newItemPreviewDialog);
    }

    /// <summary>
    /// Shows the news dialog.
    /// </summary>
    /// <param name="notifications">Notifications.</param>
    public void ShowNewsDialog(NewsNotification[] notifications)
    {
        GUINewsDialogController dialog = this.newsDialog.GetComponent<GUINewsDialogController>();
        dialog.Initialize(notifications);
        this.ShowDialog(this.newsDialog);
    }

    /// <summary>
    /// Hides the news dialog.
    /// </summary>
    public void HideNewsDialog()
    {
        this.HideDialog(this.newsDialog);
    }

    /// <summary>
    /// Shows the range bar.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowRangeBar(bool show)
    {
        // Friends' distance shows only when the range bar is hidden and outside the tutorial; the
        // tutorial guide follows the tutorial generator flag.
        rangeBar.SetActive(show);
        friendsRunDistance.SetActive(!show && !MapGenerator.Instance.enableTutorialGenerator);
        tutorialGuideContainer.SetActive(MapGenerator.Instance.enableTutorialGenerator);
    }

    /// <summary>
    /// Shows the pause button.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowPauseButton(bool show)
    {
        pauseButton.gameObject.SetActive(show);
    }

    /// <summary>
    /// Shows the news.
    /// </summary>
    public static void ShowNews()
    {
        // News is never shown during the tutorial. Only notifications that are not dismissed, are
        // ready and are not processing are listed, and nothing opens if none are left.
        if(!LoggedUser.Current.UserData.TutorialActive)
        {
            if(LoggedUser.Current.Notifications.GetNotificationByType(NotificationType.News).Count > 0)
            {
                NewsNotification[] unreadNewsNotifications = LoggedUser.Current.Notifications.GetNotificationByType(NotificationType.News).Cast<NewsNotification>().Where((NewsNotification notification) => { return !notification.IsDismissed && notification.IsReady && !notification.Processing; }).ToArray();
                if(unreadNewsNotifications.Length > 0)
                {
                    Instance.ShowNewsDialog(unreadNewsNotifications);
                }
            }
        }
    }
    
    public void ClientVersionUpdateDialog(UpdateInfo updateInfo)
    {
        // A main update quits the application when the dialog is closed. A minor update is shown
        // once, because this class never resets the flag.
        switch(updateInfo) {
            case UpdateInfo.MainUpdate:
                ShowInformationDialog("Update available", "New version is available for you :). However due to big changes you have to update your game prior to playing it.", delegate() {
                    Application.Quit();
                });
                break;
            case UpdateInfo.MajorUpdate:
                ShowInformationDialog("Update available", "New version is available for you :)", null);
                break;
            case UpdateInfo.MinorUpdate:
                if(!minorUpdateDialogShown)
                {
                    minorUpdateDialogShown = true;
                    ShowInformationDialog("Update available", "New version is available for you :)", null);
                }
                break;
            default:
                break;
        }
    }

    public void LoginWithFacebook()
    {
        FacebookIntegration.LogIn();
    }
}
