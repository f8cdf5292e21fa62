// Ids that the scene stores: MenuScreenController.screen, and the clip and effect ids that
// AudioManager and EffectsManager match by number (SyncClips, SyncEffects). Keep the numbers when
// adding values.

public enum MenuScreens
{
	MainMenu = 0,
	PlayMenu = 1,
	Loadout = 2,
	AbilityLoadout = 3,
	LeaderBoard = 4,
	SettingsMenu = 5,
	CustomizationLoadout = 6,
	CustomizationLoadoutItem = 7,
	StoreMenu = 8,
	PickBanMenu = 9,
	RankPathMenu = 10,
	SeasonTournament = 11,
	SeasonTournamentHallOfFame = 12,
	SeasonTournamentNext = 13
}

/// <summary>
/// Music; AudioManager.PlayBackground(string) also finds these by name.
/// </summary>
public enum BackgroundClip
{
	Login = 0,
	Menu1 = 1,
	Game = 2,
	Game2 = 3,
	Intro = 4,
	Outro = 5
}

public enum EffectClip
{
	BrocoinGain = 0,
	ManaGain = 1,
	ItemReceived1 = 2,
	Win1 = 3,
	Lose1 = 4,
	Losing1 = 5,
	SpellEffectBlinkIn = 6,
	SpellEffectBlinkOut = 7,
	SpellEffectDash = 8,
	SpellEffectRun = 9,
	SpellEffectLinken = 10,
	SpellEffectLinkenEnd = 11,
	SpellEffectShield = 12,
	SpellEffectSilenc = 13,
	SpellEffectSmoke = 14,
	SpellEffectStun = 15,
	SpellEffectTunder = 16
}

/// <summary>
/// No voice is played: AudioManager.PlayVoice has no caller, so the voice group syncs to no clips.
/// </summary>
public enum VoiceClip
{
}

public enum GameVisualEffect
{
	BrocoinGainEffect = 0,
	ManaGainEffect = 1,
	LeapEffect2 = 2,
	DieEffect1 = 3,
	LoveHartsEffect = 4,
	StunEffect = 5,
	SilenceEffect = 6,
	BlinkInEffect = 7,
	BlinkOutEffect = 8,
	BoostRunEffect = 9,
	SpellImmunityEffect = 10,
	SlowImmunityEffect = 11,
	SilenceAbilityEffect = 12,
	SmokeEffect = 13,
	StunAbilityEffect = 14,
	TunderboltAttackEffect = 15,
	TunderboltSlowEffect = 16
}
