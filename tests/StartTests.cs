/*
 * Checks where a fresh start lands: the sign-in dialog shown, the login background clip playing,
 * the main menu active and no processing dialog.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void A_new_player_starts_at_the_sign_in_dialog_on_the_main_menu()
	{
		Game.Start();
		Assert.True(Game.StepUntil(() => GuiGameController.Instance.signinDialog.gameObject.activeSelf));

		Assert.Equal(BackgroundClip.Login, GameHost.Get<BackgroundClip>(AudioManager.Instance, "currentPlayingBackgroundClip"));
		Assert.True(MenuNavigationController.Instance.IsActive(MenuScreens.MainMenu));
		Assert.False(GuiGameController.Instance.processingDialog.gameObject.activeSelf);
	}
}
