// Scene 1, built in code as its scene data would hold it: the managers with their settings, the GUI
// (dialogs, menu screens, in-game UI), the tutorial steps, and the listeners the scene wires. Objects
// are made in Start order under one inactive root, which is activated at the end as a load would.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static MenuScreens;
using Step = GameTutorialManager.TutorialStepEnum;

public static partial class GameHost
{
	// Every dialog of GuiGameController (by field) and its controller.
	static readonly (string field, Type controller)[] DialogTable =
	{
		("informationDialog", null), ("pauseDialog", null), ("trainingEndDialog", typeof(GUITrainingEndController)),
		("findingGameDialog", null), ("signinDialog", typeof(GUILoginController)), ("processingDialog", null),
		("pregameCountdownDialog", typeof(GUIPreGameCountdownController)), ("versusEndDialog", typeof(GUIVersusEndController)),
		("observerVersusEndDialog", typeof(GUIObserverVersusEndDialogController)), ("changeNicknameDialog", null), ("soundSettingsDialog", null),
		("feedbackDialog", typeof(GUIFeedbackDialogController)), ("friendsDialog", typeof(GUIFriendDialogController)),
		("privateGameDialog", typeof(GUIGameListController)), ("createPrivateGameDialog", typeof(GUIPrivateGameDialogController)),
		("selectRegionDialog", typeof(GUISelectRegionDialogController)), ("buyItemDialog", typeof(GUIBuyItemDialogController)), ("buySetDialog", typeof(GUIBuySetDialogController)),
		("verifyEmailDialog", typeof(GUIVerifyEmailDialogController)), ("tutorialDialog", null), ("countdownDialog", typeof(GUICountDialogController)),
		("privateGameLobbyDialog", typeof(GUIPrivateGameLobbyController)), ("redeemVoucherDialog", typeof(GUIRedeemVoucherDialogController)),
		("newItemPreviewDialog", typeof(GUINewItemPreviewDialogController)), ("dailyQuestsDialog", typeof(GUIDailyQuestDialogController)),
		("addFriendDialog", typeof(GUIAddFriendDialogController)), ("newsDialog", typeof(GUINewsDialogController)),
	};

	// Every menu screen: its controller, what the screen shows around it, and its camera set.
	static readonly (MenuScreens screen, Type controller, bool topBar, bool season, bool friends, bool quests, bool background, int camera)[] ScreenTable =
	{
		(MainMenu, null, true, true, true, true, false, 0),
		(PlayMenu, null, true, true, true, true, false, 0),
		(Loadout, typeof(GUILoadoutController), true, false, true, true, true, 1),
		(AbilityLoadout, typeof(GUILoadoutAbilityController), true, false, false, false, true, 1),
		(LeaderBoard, typeof(GUILeaderBoardController), true, false, true, false, true, 0),
		(SettingsMenu, typeof(GUISettingsController), true, false, false, false, true, 0),
		(CustomizationLoadout, typeof(GUILoadoutCustomizationMenu), true, false, false, false, false, 2),
		(CustomizationLoadoutItem, typeof(GUILoadoutCustomizationItemMenu), true, false, false, false, false, 2),
		(StoreMenu, typeof(GUIStoreController), true, false, false, false, true, 2),
		(PickBanMenu, typeof(GUIPickBanMenuController), false, false, false, false, true, 0),
		(RankPathMenu, typeof(GUIRankPathController), true, false, false, false, true, 0),
		(SeasonTournament, typeof(GUITournamentMenuController), true, true, false, false, true, 0),
		(SeasonTournamentHallOfFame, typeof(GUITournamentHallOfFameMenuController), true, false, false, false, true, 0),
		(SeasonTournamentNext, typeof(GUITournamentNextMenuController), true, false, false, false, true, 0),
	};

	static void BuildMainScene()
	{
		GameObject scene = Obj("main scene", null, false);

		// Services and managers.
		AzureServiceManager azure = Add<AzureServiceManager>(Obj("azure service", scene));
		Set(azure, "baseAddress", BackendUrl, "serviceToken", "host-service-token", "processingQueuePeriod", 30f);
		Settings settings = Set(Add<Settings>(Obj("settings", scene)), "clientVersion", "1.0.0", "clientVersionCheckPeriod", 30);
		GameObject userObject = Obj("logged user", scene);
		Add<LVLVerifier>(userObject);
		LoggedUser user = Add<LoggedUser>(userObject);
		GameManager game = Networked<GameManager>(scene, "game manager", 1);
		Set(game, "playerColors", new[] { PlayerColor, OpponentColor }, "spawnPosition", new Vector3(2f, 0.5f, 0f));
		PickBanManager pickBan = Networked<PickBanManager>(scene, "pick ban manager", 2);

		GameObject cameraObject = Obj("camera", scene);
		cameraObject.tag = "MainCamera";
		cameraObject.transform.position = new Vector3(0f, 3f, -10f);
		Camera camera = Add<Camera>(cameraObject);
		Set(Add<PlayerCamera>(cameraObject), "navigateTime", 0.5f, "navigateCurve", Curve(0f, 1f), "zoomingCoeficient", 4f, "zoomingSpeed", 1f,
			"spectatorCameraFollowSpeedCoeficient", 10f, "fastMoveDistance", 30f, "cameraSets", new[]
			{
				new CameraSet { Position = new Vector3(0f, 3f, -10f), Size = 6f },
				new CameraSet { Position = new Vector3(3f, 2f, -10f), Size = 4f, Animate = true },
				new CameraSet { Position = new Vector3(-3f, 2f, -10f), Size = 3.5f, Animate = true },
			});

		AudioManager audio = Add<AudioManager>(Obj("audio", scene));
		Set(audio, "masterMixer", new AudioMixerGroup { audioMixer = new AudioMixer() },
			"backgroundClips", Clips<BackgroundClip>(10f), "voiceClips", Clips<VoiceClip>(1f), "effectClips", Clips<EffectClip>(1f));
		Add<EffectsManager>(Obj("effects", scene)).effects = new EffectsManager.EffectList
		{
			effectsArray = Enum.GetValues(typeof(GameVisualEffect)).Cast<GameVisualEffect>()
				.Select(e => new EffectsManager.Effect { effectId = (int)e, effectName = e.ToString(), effectObject = (GameObject)Resources.Load("Effects/" + e) }).ToArray()
		};
		Set(Add<ItemDescriptorManager>(Obj("item descriptors", scene)), "itemDescriptors", Catalogue());
		GameObject abilities = Obj("abilities", scene);
		foreach (var a in AbilityTable)
			Ability(a, abilities);
		Add<AbilityLoadoutManager>(abilities);

		MapGenerator map = Add<MapGenerator>(Obj("map generator", scene));
		Set(map, "camera", camera, "generatorSeed", 1, "pregenerateDistance", 30f, "ortograpicSizeChangeTreshold", 0.1f,
			"wolrdBuildingLvlProgress", Curve(0f, 1f), "maxLvlProgressDistance", 1000f, "levelProgressPeriod", 100f,
			"worldBuildingSectionGroups", new[] { new SectionGroup { generatingCurve = Curve(1f, 1f), wolrdBuildingSections = Prefabs("Sections", "start", "coins", "hazards") } },
			"tutorialBuildingBlocks", Prefabs("Sections", "tutorial0", "tutorial1", "tutorial2"), "minCheckpointDistance", 60f, "maxCheckpointDistance", 100f,
			"lastCheckpointObject", Checkpoint(scene), "newCheckpointObject", Checkpoint(scene), "backgroundLayers", new BackgorundParalaxLayer[0]);
		FriendFlagsManager flags = Add<FriendFlagsManager>(Obj("friend flags", scene));
		flags.friendRunFlag = (GameObject)Resources.Load("FriendRunFlag");
		Add<NetworkManager>(Obj("network", scene));
		Add<FRACHManager>(Obj("ads", scene));
		Add<AutoplayManager>(Obj("autoplay", scene));
		Set(Add<SlowMotion>(Obj("slow motion", scene)), "slowingDuration", 0.5f, "slowTimeCurve", Curve(0f, 1f));

		// The GUI: in-game UI, menu, dialogs.
		GameObject gui = Obj("gui", scene);
		GuiGameController gg = Add<GuiGameController>(gui);
		GUIMenuController menus = Add<GUIMenuController>(gui);
		GameObject gameUi = Obj("game ui", gui), observerUi = Obj("observer ui", gui), menu = Obj("menu", gui);
		Set(menus, "mainMenuObject", menu, "gameUIObject", gameUi, "observerUIObject", observerUi);

		GUIAbilityController abilityUi = Set(Ui<GUIAbilityController>(gameUi, "abilities"), "informationShowTime", 1.5f);
		Click(abilityUi.abilityButton1, abilityUi.ExucuteAbility1);
		Click(abilityUi.abilityButton2, abilityUi.ExecuteAbility2);
		Ui<GUIManaBarController>(gameUi, "mana");
		Ui<GUIBrocoinController>(gameUi, "coins").auto = true;
		GUIFriendsRunIndicator friendsRun = Ui<GUIFriendsRunIndicator>(gameUi, "friends run");
		GUITutorialGuideController guide = Set(Ui<GUITutorialGuideController>(gameUi, "tutorial guide"), "guidenceSlowTimeValue", 0.3f);
		GameObject resume = Get<GameObject>(guide, "resumeButton");
		Click(Add<Button>(resume), guide.ResumeTime);
		// The chat button: pressed it shows the wheel, a drag picks an option, release sends it.
		GUIChatwheelButton chat = Set(Ui<GUIChatwheelButton>(gameUi, "chat wheel", false), "selectIndicatorTravel", 60f, "selectTreshold", 20f);
		chat.onSelect.AddListener(i => GameManager.Current.SendChatPhrase(i));
		Pointer(Obj("chat", gameUi), (EventTriggerType.PointerDown, _ => chat.ShowChatwheel()), (EventTriggerType.Drag, chat.SelectChatwheelOption),
			(EventTriggerType.PointerUp, _ => chat.HideChatwheel()));
		PlayerJumpInput jump = Add<PlayerJumpInput>(Obj("jump area", gameUi));
		Pointer(jump.gameObject, (EventTriggerType.PointerDown, _ => jump.JumpInputPressed()), (EventTriggerType.PointerUp, _ => jump.JumpInputReleased()));
		Add<DistanceCounter>(Obj("distance", gameUi));
		// The chat phrase's speaker: the character and its bubble, hidden until a phrase shows them.
		GameObject speech = Obj("speech character", gameUi, false);
		Set(gg, "speechCharacterContainer", speech, "speechCharacter", Ui<Character>(speech, "character"), "speechBubbleController", Ui<GUIBubbleSpeachController>(speech, "bubble"));
		GameObject actionText = Obj("action information", gameUi, false);
		actionText.AddComponent<Animation>();
		Set(gg, "rangeBar", Set(Ui<GUIDistanceBarController>(gameUi, "range bar"), "maxWidth", 300f).gameObject, "friendsRunDistance", friendsRun.gameObject,
			"tutorialGuideContainer", guide.gameObject, "tutorialGuideResumeButton", resume, "tutorialGuideText", Get<Text>(guide, "guidenceText"),
			"jumpAreaButton", jump.gameObject, "pauseButton", Btn(gameUi, "pause", () => gg.PauseGame(true)),
			"actionInformationText", Add<Text>(actionText), "spawnPosition", new Vector2(2f, 0.5f), "fadeInTime", 0.5f);
		for (int i = 0; i < 2; i++)
			Set(Ui<GUIPlayerInfoController>(observerUi, "player " + i), "playerIndex", i);

		MenuNavigationController nav = Add<MenuNavigationController>(menu);
		GameObject topBar = Obj("top bar", menu);
		GUIBrocoinController coins = Ui<GUIBrocoinController>(topBar, "coins");
		GUIUserNameBinding userName = Ui<GUIUserNameBinding>(topBar, "user name");
		Ui<GUIRankController>(topBar, "rank").autoUpdate = true;
		GUITournamentInviteCounterController invites = Ui<GUITournamentInviteCounterController>(topBar, "tournament invites");
		GUISeasonProgressController season = Set(Ui<GUISeasonProgressController>(menu, "season progress"), "activeTournamentInfo", new Color(1f, 0.8f, 0.2f, 1f),
			"nonActiveTournamentInfo", new Color(0.6f, 0.6f, 0.6f, 1f));
		Button friendsButton = Btn(menu, "friends", () => gg.ShowFriendsDialog(true)), questsButton = Btn(menu, "quests", () => gg.ShowDailyQuestsDialog(true));
		GUIOnlineFriendsCountController online = Ui<GUIOnlineFriendsCountController>(friendsButton.gameObject, "online");
		Ui<GUIDailyQuestCountController>(questsButton.gameObject, "count");
		FpsCounter fps = Add<FpsCounter>(Obj("fps", menu));
		Set(nav, "backButton", Btn(menu, "back", nav.NavigateBack), "seasonProgressBar", season.gameObject, "friendsButton", friendsButton.gameObject,
			"questsButton", questsButton.gameObject, "topBar", topBar, "backgroundImage", Add<Image>(Obj("background", menu)));
		nav.backButton.gameObject.SetActive(false); // the main menu, the first screen, has no back

		Dictionary<MenuScreens, GameObject> screens = new Dictionary<MenuScreens, GameObject>();
		List<Component> controllers = new List<Component>();
		foreach (var s in ScreenTable)
		{
			GameObject go = screens[s.screen] = Obj(s.screen.ToString(), menu);
			Set(Add<MenuScreenController>(go), "screen", s.screen, "showTopBar", s.topBar, "showSeasonBar", s.season, "showFriends", s.friends,
				"showQuests", s.quests, "showBackground", s.background, "cameraSet", s.camera);
			if (s.controller != null)
				controllers.Add(Add(go, s.controller));
		}
		T Screen<T>(MenuScreens s) => screens[s].GetComponent<T>();
		void OnNavigate(MenuScreens s, UnityAction enter, UnityAction leave = null)
		{
			MenuScreenController c = Screen<MenuScreenController>(s);
			if (enter != null) c.onNavigate.AddListener(enter);
			if (leave != null) c.onLeave.AddListener(leave);
		}
		// Set before filling: the training loadout's board lists friends by run distance.
		Set(Screen<GUILoadoutController>(Loadout), "friendsLeaderBoard", Set(Ui<GUILeaderBoardController>(screens[Loadout], "friends board"),
			"orderBy", GUILeaderBoardController.FriendsOrder.ByDistance, "showMax", 10, "topPlayersToggle", null, "friendsToggle", null));
		Set(Screen<GUILeaderBoardController>(LeaderBoard), "showMax", 50);
		Set(Screen<GUISettingsController>(SettingsMenu), "fpsCounterObject", fps);
		foreach (Component c in controllers)
			Fill(c);

		GameObject signIn = Btn(screens[MainMenu], "sign in", () => GuiGameController.ShowSignInDialog(true)).gameObject;
		signIn.SetActive(false);
		Buttons(screens[MainMenu], ("play", nav.NavigateToPlayMenu), ("store", nav.NavigateToStoreMenu), ("settings", nav.NavigateToSettingsMenu),
			("tournament", nav.NavigateToSeasonTournamentMenu), ("rank path", nav.NavigateToRankPathMenu));
		Buttons(screens[PlayMenu], ("training", () => nav.NavigateToLoadout(true)), ("ranked", () => nav.NavigateToLoadout(false)),
			("private match", nav.NavigateToPrivateMatchLoadout), ("leaderboard", nav.NavigateToLeaderBoard));

		GUILoadoutController loadout = Screen<GUILoadoutController>(Loadout);
		Click(loadout.trainingButton, () => { gg.StarTraining(); menus.ShowMenu(false); });
		Click(loadout.rankedButton, gg.FindGame);
		Click(loadout.privateMatchButton, () => gg.ShowPrivateGameDialog(true));
		// The debug build's replay modes, one toggle each under the replay container: manual (on), record, autoplay.
		GameObject replay = Get<GameObject>(loadout, "replayContainer");
		Toggle manual = Add<Toggle>(Obj("manual", replay));
		manual.isOn = true;
		manual.onValueChanged.AddListener(loadout.ManualToggle);
		Add<Toggle>(Obj("record", replay)).onValueChanged.AddListener(loadout.RecordToggle);
		Get<Toggle>(loadout, "autoreplayToggle").transform.parent.SetParent(replay.transform, false);
		Get<Toggle>(loadout, "autoreplayToggle").onValueChanged.AddListener(loadout.AutoplayToggle);
		Buttons(screens[Loadout], ("abilities", nav.NavigateToAbilityLoadout), ("customize", nav.NavigateToCustomizationLoadoutMenu),
			("region", () => gg.ShowSelectRegionDialog(true)));

		GUILoadoutAbilityController abilityLoadout = Screen<GUILoadoutAbilityController>(AbilityLoadout);
		OnNavigate(AbilityLoadout, abilityLoadout.LoadAbilities, abilityLoadout.SaveAbilities);
		GUIPreviewController abilityPreview = Fill(Add<GUIPreviewController>(screens[AbilityLoadout]));
		abilityPreview.onAbilitySelect.AddListener(abilityLoadout.SelectAbility);
		Btn(abilityPreview.gameObject, "select", abilityPreview.SelectPreviewedAbility);
		AbilityButtons(screens[AbilityLoadout], true, null);

		GUILeaderBoardController board = Screen<GUILeaderBoardController>(LeaderBoard);
		OnNavigate(LeaderBoard, board.LoadLeaderBoard);
		board.topPlayersToggle.onValueChanged.AddListener(board.ToggleTopPlayers);
		board.friendsToggle.onValueChanged.AddListener(board.ToggleFriends);

		GUISettingsController settingsMenu = Screen<GUISettingsController>(SettingsMenu);
		OnNavigate(SettingsMenu, settingsMenu.BindValues, settings.SaveSettings);
		foreach (Slider slider in new[] { settingsMenu.masterVolumeSlider, settingsMenu.masterVolumeSlider2, settingsMenu.backgroundVolumeSlider, settingsMenu.sfxVolumeSlider })
		{
			slider.minValue = -80f;
			slider.maxValue = 0f;
		}
		settingsMenu.masterVolumeSlider.onValueChanged.AddListener(settingsMenu.ChangeVolume);
		settingsMenu.masterVolumeSlider2.onValueChanged.AddListener(settingsMenu.ChangeVolume);
		settingsMenu.backgroundVolumeSlider.onValueChanged.AddListener(settingsMenu.ChangeBackgroundVolume);
		settingsMenu.sfxVolumeSlider.onValueChanged.AddListener(settingsMenu.ChangeSfxVolume);
		settingsMenu.fpsCounterToggle.onValueChanged.AddListener(settingsMenu.ChangeFpsCounter);
		Click(settingsMenu.facebookConnectButton, settingsMenu.ConnectToFacebook);
		Wire(settingsMenu, ("verifyEmailButton", () => gg.ShowVerifyEmailDialog(true)), ("disconnectDeviceButton", gg.DisconnectDevice));

		GUILoadoutCustomizationMenu customization = Screen<GUILoadoutCustomizationMenu>(CustomizationLoadout);
		OnNavigate(CustomizationLoadout, customization.ReloadIconImages);
		foreach (ItemDescriptor.ItemType type in Enum.GetValues(typeof(ItemDescriptor.ItemType)))
			Buttons(screens[CustomizationLoadout], (type.ToString(), () => nav.NavigateToCustomizationItemLoadoutMenu(type.ToString())));
		GUILoadoutCustomizationItemMenu itemMenu = Screen<GUILoadoutCustomizationItemMenu>(CustomizationLoadoutItem);
		OnNavigate(CustomizationLoadoutItem, null, itemMenu.ApplyEquipedItem);
		Wire(itemMenu, ("equipButton", itemMenu.EquipSelected), ("unequipButton", itemMenu.Unequip), ("buyButton", itemMenu.Buy), ("buySetButton", itemMenu.BuySet),
			("setButton", itemMenu.SelectSet), ("backFromSetButton", itemMenu.DeselectSet));
		Set(Get<GUIShopItem>(itemMenu, "storeItemObject"), "backgroundImageColorNormal", Color.white, "backgroundImageColorSelected", Color.yellow);
		GUIStoreController store = Screen<GUIStoreController>(StoreMenu);
		// A tile is a button that selects its item.
		foreach (GUIShopItem tile in new[] { Get<GUIShopItem>(itemMenu, "storeItemObject"), Get<GUIShopItem>(store, "storeItemObject") })
			Click(Add<Button>(tile.gameObject), tile.Select);
		OnNavigate(StoreMenu, store.LoadDealItems);
		Buttons(screens[StoreMenu], ("items", nav.NavigateToStoreItemsMenu));

		GUIPickBanMenuController pickBanMenu = Screen<GUIPickBanMenuController>(PickBanMenu);
		Wire(pickBanMenu, ("pickBanButton", pickBanMenu.ConfirmSelection));
		AbilityButtons(screens[PickBanMenu], false, pickBanMenu.SelectAbility);
		Get<PickBanSelectionUnityEvent>(pickBan, "onPickBanSelected").AddListener(pickBanMenu.OnSelectAbility);
		GUIRankPathController rankPath = Screen<GUIRankPathController>(RankPathMenu);
		OnNavigate(RankPathMenu, rankPath.InitializeRankPath, rankPath.DismissReached);
		GUITournamentMenuController tournament = Screen<GUITournamentMenuController>(SeasonTournament);
		OnNavigate(SeasonTournament, tournament.Initialize);
		Buttons(screens[SeasonTournament], ("hall of fame", nav.NavigateToSeasonTournamentHallOfFameMenu), ("next", nav.NavigateToSeasonTournamentNextMenu));
		Click(Add<Button>(Get<GameObject>(tournament, "watchTournamentButton")), tournament.WatchTournament);
		OnNavigate(SeasonTournamentHallOfFame, Screen<GUITournamentHallOfFameMenuController>(SeasonTournamentHallOfFame).Initialize);
		GUITournamentHallOfFameListItem fame = Row<GUITournamentHallOfFameListItem>(Get<GUITournamentHallOfFameList>(Screen<GUITournamentHallOfFameMenuController>(SeasonTournamentHallOfFame), "tournamentList"));
		Click(Add<Button>(Get<GameObject>(fame, "watchReplayButton")), fame.WatchReplay);
		Click(Add<Button>(Get<GameObject>(fame, "watchHighlightsButton")), fame.WatchHighlights);
		GUITournamentNextMenuController next = Screen<GUITournamentNextMenuController>(SeasonTournamentNext);
		OnNavigate(SeasonTournamentNext, next.Initialize);
		Click(Add<Button>(Get<GameObject>(next, "acceptInviteButton")), next.AcceptInvite);
		Click(Add<Button>(Get<GameObject>(next, "declineInviteButton")), next.DeclineInvite);

		Dialogs(gui, gg, menus, nav, game, settingsMenu, audio);

		// The tutorial: its steps in order, and the sign-in step reported by the sign-in.
		GameObject tutorialObject = Obj("tutorial", scene);
		Set(Add<GameTutorialManager>(tutorialObject), "tutorialGuide", guide, "helpTextTime", 4f);
		TutorialStep(tutorialObject, Step.SoloRunFirstQuest, false, null, () => { gg.StartTutorialGame(); menus.ShowMenu(false); },
			"Tap and hold to jump.", "Run 100 m to finish your first quest.");
		TutorialStep(tutorialObject, Step.SoloRunFinishQuests, true, null, null, "Now collect coins and beat the clock to finish all three quests.");
		TutorialStep(tutorialObject, Step.SignIn, true, signIn, null, "Sign in or create an account to keep your progress.");
		TutorialStep(tutorialObject, Step.SetNickName, true, null, () => gg.ShowChangeNicknameDialog(true), "Choose your nickname.");
		TutorialStep(tutorialObject, Step.BuyItemIntroduction, true, null, nav.NavigateToStoreMenu, "Buy your first item in the store.");
		TutorialStepProcessCall signedIn = Set(Add<TutorialStepProcessCall>(tutorialObject), "tutorialStepType", Step.SignIn);

		Set(Ui<FadeOverlay>(gui, "fade overlay"), "fadeInCurve", Curve(1f, 0f), "fadeOutCurve", Curve(0f, 1f));
		FacebookIntegration facebook = Add<FacebookIntegration>(Obj("facebook", scene));
		Set(facebook, "appId", "host-app", "redirectUri", BackendUrl + "fbcallback", "permissions", "public_profile,email");
		// The debug build's tools: the debug camera on the main camera, and a panel of every item whose buttons equip theirs.
		if (Debug.isDebugBuild)
		{
			Set(Add<PreviewCamera>(cameraObject), "mainUIContainer", gui, "zoomSpeed", 0.1f, "cameraSpeed", 0.2f);
			TestGUIItem item = Ui<TestGUIItemPanel>(gui, "item panel").itemObject;
			Click(item.button, item.EquipItem);
		}

		// The listeners the scene wires.
		settings.onLoadSettings.AddListener(audio.SetMasterVolumeFromSettings);
		settings.onLoadSettings.AddListener(audio.SetBackgroundVolumeFromSettings);
		settings.onLoadSettings.AddListener(audio.SetSFXVolumeFromSettings);
		settings.onLoadSettings.AddListener(fps.SetFpsCounterFromSettings);
		settings.onUpdateCheck.AddListener(gg.ClientVersionUpdateDialog);
		GUIFriendDialogController friends = Get<GUIDialog>(gg, "friendsDialog").GetComponent<GUIFriendDialogController>();
		GUIFriendRequestNotificationController request = Row<GUIFriendRequestNotificationController>(Get<GUINotificationListController>(friends, "friendRequestController"));
		Buttons(Get<GameObject>(request, "actionContainer"), ("accept", request.AcceptFriendRequest), ("dismiss", request.DeclineFriendRequest));
		foreach (UnityAction call in new UnityAction[] { coins.UpdateBrocoisFromLoggedUser, userName.UpdateName, season.UpdateProgress, map.UpdateGeneratorSeed })
			user.onDataUpdate.AddListener(call);
		user.onSave.AddListener(userName.UpdateName);
		user.onFriendsUpdate.AddListener(friends.UpdatedFriendList);
		user.onFriendsUpdate.AddListener(Get<GUIDialog>(gg, "createPrivateGameDialog").GetComponentsInChildren<GUIFriendDialogController>(true)[0].UpdatedFriendList);
		user.onFriendsUpdate.AddListener(online.UpdateCount);
		user.onNotificationsUpdate.AddListener(friends.UpdateNotificationList);
		user.onNotificationsUpdate.AddListener(invites.UpdateInviteCounter);
		user.onTournamentsUpdate.AddListener(season.UpdateTournamentInfo);
		user.onLogInUser.AddListener(itemMenu.LoadEquipedItems);
		user.onLogInUser.AddListener(signedIn.ProcessTutorialStep);
		map.onBlockGenerated.AddListener(flags.NewBlockGenerated);
		map.onGeneratorReset.AddListener(flags.ResetFlags);
		map.onGeneratorReset.AddListener(friendsRun.ResetPassedFriends);

		scene.SetActive(true);
	}

	// The dialogs, each with its controller, and their buttons. Leaving a training run for the menu
	// also takes the game back online (the run went offline).
	static void Dialogs(GameObject gui, GuiGameController gg, GUIMenuController menus, MenuNavigationController nav, GameManager game, GUISettingsController settingsMenu, AudioManager audio)
	{
		foreach (var d in DialogTable)
		{
			GameObject go = Obj(d.field, gui, false);
			Set(gg, d.field, Fill(Add<GUIDialog>(go)));
			if (d.controller != null)
				Fill(Add(go, d.controller));
		}
		GameObject D(string field) => Get<GUIDialog>(gg, field).gameObject;
		T C<T>(string field) => D(field).GetComponent<T>();

		GameObject info = D("informationDialog"), yesNo = Obj("yes no", info);
		Buttons(yesNo, ("yes", () => gg.InformationDialogClose(true)), ("no", () => gg.InformationDialogClose(false)));
		Set(gg, "informationDialogOKButton", Btn(info, "ok", gg.InformationDialogClose).gameObject, "informationDialogYesNoButtons", yesNo,
			"informationDialogTitle", Add<Text>(Obj("title", info)), "informationDialogText", Add<Text>(Obj("text", info)),
			"processingDialogText", Add<Text>(Obj("text", D("processingDialog"))), "processingDialogCancelButton", Btn(D("processingDialog"), "cancel", gg.CancelProcessingDialog),
			"stopFindingGameButton", Btn(D("findingGameDialog"), "stop", gg.CancelFinding).gameObject);
		Fill(gg);

		Buttons(D("pauseDialog"), ("resume", () => gg.PauseGame(false)), ("restart", () => { gg.PauseGame(false); gg.ResetGame(); }),
			("leave", () => { gg.PauseGame(false); gg.EndTrainingGame(); menus.ShowMenu(true); NetworkManager.Current.ReconnectToPhoton(); }));
		GUITrainingEndController trainingEnd = C<GUITrainingEndController>("trainingEndDialog");
		Click(trainingEnd.fromCheckpointButton, () => { gg.HideTrainingEndDialog(); gg.FromLastCheckpoint(); });
		Click(trainingEnd.watchAdButton, () => { gg.HideTrainingEndDialog(); gg.FromLastCheckpoint(); });
		Click(trainingEnd.getBrocoinsButton, () => { gg.HideTrainingEndDialog(); gg.EndTrainingGame(); menus.ShowMenu(true); NetworkManager.Current.ReconnectToPhoton(); nav.NavigateToStoreMenu(); });
		Buttons(D("trainingEndDialog"), ("restart", () => { gg.HideTrainingEndDialog(); gg.ResetGame(); }),
			("menu", () => { gg.HideTrainingEndDialog(); gg.EndTrainingGame(); menus.ShowMenu(true); NetworkManager.Current.ReconnectToPhoton(); }));
		GUILoginController login = C<GUILoginController>("signinDialog");
		Buttons(D("signinDialog"), ("log in", login.LogInWithEmail), ("create account", login.CreateNewAccount), ("request code", login.RequestResetPasswordCode),
			("reset password", login.ResetPassword), ("facebook", gg.LoginWithFacebook), ("tutorial", gg.StartTutorial),
			("forgot password", login.CopyEmailAddressToPasswordResetAddress));
		Buttons(settingsMenu.gameObject, ("feedback", gg.ShowFeedbackDialog), ("nickname", () => gg.ShowChangeNicknameDialog(true)),
			("sound", () => gg.ShowSoundSettingsDialog(true)), ("redeem", () => gg.ShowRedeemVoucherDialog(true)), ("log out", login.LogOut));

		GUIVersusEndController versusEnd = C<GUIVersusEndController>("versusEndDialog");
		Click(versusEnd.findMatchButton, () => { gg.HideVersusEndDialog(); gg.FindGame(); });
		Click(versusEnd.rematchButton, game.RematchRequest);
		Wire(versusEnd, ("changeSpellsButton", () => { gg.HideVersusEndDialog(); menus.ShowMenu(true); nav.NavigateToAbilityLoadoutFromGame(); }),
			("saveLastRecord", () => AutoplayManager.Instance.SaveLastRecord()));
		Buttons(D("versusEndDialog"), ("menu", () => { gg.HideVersusEndDialog(); GameManager.LeaveGame(); menus.ShowMenu(true); nav.NavigateToLoadout(); }));
		Buttons(D("observerVersusEndDialog"), ("close", () => { gg.HideObserverVersusEndDialog(); GameManager.LeaveGame(); menus.ShowMenu(true); }));

		InputField nickname = Add<InputField>(Obj("nickname", D("changeNicknameDialog")));
		Buttons(D("changeNicknameDialog"), ("ok", () => settingsMenu.ChangeNickname(nickname)), ("cancel", () => gg.ShowChangeNicknameDialog(false)));
		Buttons(D("soundSettingsDialog"), ("default", () => { audio.SetDefaultVolumeSettings(); settingsMenu.BindValues(); }), ("close", () => gg.ShowSoundSettingsDialog(false)));
		GUIFeedbackDialogController feedback = C<GUIFeedbackDialogController>("feedbackDialog");
		for (int i = 0; i < feedback.starButtons.Length; i++)
		{
			int stars = i + 1;
			Click(feedback.starButtons[i], () => feedback.Rate(stars));
		}
		Buttons(D("feedbackDialog"), ("submit", feedback.SubmitFeedback), ("close", feedback.CallCloseCallback));
		Buttons(D("friendsDialog"), ("add friend", () => gg.ShowAddFriendDialog(true)), ("close", () => gg.ShowFriendsDialog(false)));
		GUIGameListController games = C<GUIGameListController>("privateGameDialog");
		Buttons(D("privateGameDialog"), ("create", games.CreateTrainingGame), ("create tournament", games.CreateTournamentGame),
			("close", () => gg.ShowPrivateGameDialog(false)));
		foreach (GUIGameListGroupController group in new[] { games.friendGameListGroup, games.otherGameListGroup })
			Btn(group.gamePanelObject.gameObject, "join", group.gamePanelObject.Connect);
		GUIPrivateGameDialogController create = C<GUIPrivateGameDialogController>("createPrivateGameDialog");
		create.publicToggle.isOn = true;
		// The friends to choose for a custom game: the friend groups again, each panel with its select toggle.
		GUIFriendDialogController chosen = Ui<GUIFriendDialogController>(D("createPrivateGameDialog"), "friends");
		foreach (GUIFriendGroupController group in new[] { chosen.playingGroup, chosen.onlineGroup, chosen.offlineGroup })
			Add<Toggle>(Obj("select", group.friendPanelObject.gameObject));
		Buttons(D("createPrivateGameDialog"), ("create", create.CreatePrivateGame), ("cancel", () => gg.ShowCreatePrivateGameDialog(false)));
		C<GUISelectRegionDialogController>("selectRegionDialog").autoToggle.isOn = true;
		Buttons(D("selectRegionDialog"), ("ok", C<GUISelectRegionDialogController>("selectRegionDialog").ChangeRegion));
		GUIBuyItemDialogController buy = C<GUIBuyItemDialogController>("buyItemDialog");
		Buttons(D("buyItemDialog"), ("buy", buy.Buy), ("cancel", () => { buy.Cancel(); gg.HideBuyItemDialog(); }));
		GUIBuySetDialogController buySet = C<GUIBuySetDialogController>("buySetDialog");
		Buttons(D("buySetDialog"), ("buy", buySet.Buy), ("cancel", () => { buySet.Cancel(); gg.HideBuySetDialog(); }));
		GUIVerifyEmailDialogController verify = C<GUIVerifyEmailDialogController>("verifyEmailDialog");
		Buttons(D("verifyEmailDialog"), ("request code", verify.RequestVerificationCode), ("verify", verify.VerifyUserEmail), ("close", () => gg.ShowVerifyEmailDialog(false)));
		Buttons(D("countdownDialog"), ("close", gg.CloseCountdownDialog));
		GUIPrivateGameLobbyController lobby = C<GUIPrivateGameLobbyController>("privateGameLobbyDialog");
		Wire(lobby, ("setPlayer1", () => lobby.SetUserAsPlayer(0)), ("setPlayer2", () => lobby.SetUserAsPlayer(1)),
			("readyButton", () => lobby.SetUserReady(true)), ("notReadyButton", () => lobby.SetUserReady(false)));
		Buttons(D("privateGameLobbyDialog"), ("observe", lobby.SetUserAsObserver),
			("leave", () => { lobby.LeaveLobby(); gg.ShowPrivateGameLobbyDialog(false); gg.ShowPrivateGameDialog(true); }));
		// Each lobby panel's first admin object is its kick button.
		foreach (string panel in new[] { "player1", "player2", "observerObject" })
		{
			GUIPlayerController p = Get<GUIPlayerController>(lobby, panel);
			Btn(Get<GameObject[]>(p, "adminObjects")[0], "kick", p.KickPlayer);
		}
		GUIRedeemVoucherDialogController redeem = C<GUIRedeemVoucherDialogController>("redeemVoucherDialog");
		Buttons(D("redeemVoucherDialog"), ("redeem", redeem.RedeemVoucher), ("close", () => gg.ShowRedeemVoucherDialog(false)));
		GUINewItemPreviewDialogController preview = C<GUINewItemPreviewDialogController>("newItemPreviewDialog");
		Wire(preview, ("previousButton", preview.PrevioseItem), ("nextButton", preview.NextItem));
		Buttons(D("newItemPreviewDialog"), ("close", () => { preview.ClosePreview(); gg.HideNewItemPreviewDialog(); }));
		Buttons(D("dailyQuestsDialog"), ("close", () => gg.ShowDailyQuestsDialog(false)));
		GUIAddFriendDialogController addFriend = C<GUIAddFriendDialogController>("addFriendDialog");
		Buttons(D("addFriendDialog"), ("send", addFriend.SendFriendRequest), ("close", () => gg.ShowAddFriendDialog(false)));
		GUINewsDialogController news = C<GUINewsDialogController>("newsDialog");
		news.onClose.AddListener(gg.HideNewsDialog);
		Buttons(D("newsDialog"), ("action", news.Action), ("next", news.Next));
	}

	// One selection button per ability: legacy ones preview and select in the loadout, the others report the type.
	static void AbilityButtons(GameObject parent, bool legacy, UnityAction<BaseAbility.AbilityTypes> select)
	{
		foreach (BaseAbility.AbilityTypes type in Enum.GetValues(typeof(BaseAbility.AbilityTypes)))
		{
			GUISelectAbilityButtonController b = Set(Ui<GUISelectAbilityButtonController>(parent, "ability " + type), "abilityTypeButton", type, "useLegacy", legacy);
			Click(b.abilityButton, b.PreviewAbility);
			if (select != null)
				b.onAbilitySelection.AddListener(select);
		}
	}

	static void TutorialStep(GameObject parent, Step type, bool saveProgress, GameObject highlight, UnityAction start, params string[] help)
	{
		TutorialStep step = Set(Add<TutorialStep>(Obj(type.ToString(), parent)), "tutorialStepType", type, "saveProgress", saveProgress,
			"highlightObject", highlight, "helpText", help);
		if (start != null)
			step.onStepStart.AddListener(start);
	}

	static T Networked<T>(GameObject parent, string name, int viewId) where T : MonoBehaviour, new()
	{
		GameObject go = Obj(name, parent);
		PhotonView view = Add<PhotonView>(go);
		view.viewID = viewId;
		T c = Add<T>(go);
		view.ObservedComponents.Add(c);
		return c;
	}

	static GameObject Checkpoint(GameObject parent)
	{
		GameObject go = Obj("checkpoint", parent, false);
		go.tag = "Checkpoint";
		Add<Checkpoint>(go);
		Add<BoxCollider2D>(go).isTrigger = true;
		return go;
	}

	// A clip for every value of the enum (blank sound of the given length), as the clip lists hold them.
	static AudioManager.AudioClipGroup Clips<T>(float seconds)
	{
		return new AudioManager.AudioClipGroup
		{
			groupClips = Enum.GetValues(typeof(T)).Cast<object>().Select(v => new AudioManager.AudioClip
			{
				clipId = (int)v, clipName = v.ToString(), audioClip = new UnityEngine.AudioClip { name = v.ToString(), length = seconds }
			}).ToArray()
		};
	}

	static Button Btn(GameObject parent, string name, UnityAction click)
	{
		Button b = Add<Button>(Obj(name, parent));
		b.onClick.AddListener(click);
		return b;
	}

	static void Click(Button button, UnityAction click)
	{
		button.onClick.AddListener(click);
	}
}
