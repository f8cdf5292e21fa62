/*
 * Runs the email verification dialog against the Azure service. One action requests a code by
 * email; the other submits the entered code and maps the numeric status in the reply to a message.
 * Each request shows a processing dialog, and its error paths hide it and write to the validation
 * text. A successful verification syncs user data before closing the dialog and returning to the
 * main menu.
 */
using UnityEngine;
using UnityEngine.UI;



public class GUIVerifyEmailDialogController : MonoBehaviour
{

	#region Properties
	[SerializeField]
	private InputField codeField;

	[SerializeField]
	private Text validationText;
	#endregion

	#region Private methods
	/// <summary>
	/// The reply's numeric status is cast straight to this enum, so renumbering a value changes
	/// which message it gets.
	/// </summary>
	public enum EmailVerificationStatus
	{
		Ok = 1,
		InvalidEmail = 2,
		InvalidCode = 3,
		CodeExpired = 4,
		MaxAttemptsExeeded = 5,
	}

	public void RequestVerificationCode()
	{
		GuiGameController.ShowProcessingDialog("Requesting verification code...");

		AzureServiceManager.RequestEmailVerificationCode(LoggedUser.Current.UserData.LoginToken, 
			(AzureServiceResult result) =>
			{
				if (result.HasError)
				{
					if (result.ConnectionUnavailable)
					{
						validationText.text = "Unable to connect. Check your internet connection.";
					} else
					{
						validationText.text = "Error has occurred during code request process. Try again.";
					}
					GuiGameController.HideProcessingDialog();
				}
				else
				{
					// Clears any earlier code before the information dialog; confirming that
					// dialog reopens the verify dialog.
					codeField.text = string.Empty;

					GuiGameController.ShowInformationDialog("Verification code", "We have sent the verification code to your email address. It should arrive in few minutes if not maybe check your junk mail or try again.", 
						() =>
						{
							GuiGameController.Instance.ShowVerifyEmailDialog(true);
						});
				}
			} );

	}

	public void VerifyUserEmail()
	{
		// An empty field is rejected locally and no request is sent.
		if (!string.IsNullOrEmpty(codeField.text))
		{
			GuiGameController.ShowProcessingDialog("Verifying user...");
			AzureServiceManager.VerifyUserEmail(LoggedUser.Current.UserData.LoginToken, codeField.text,
				(AzureServiceResult result) => 
				{
					if (result.HasError)
					{
						if (result.ConnectionUnavailable)
						{
							validationText.text = "Unable to connect. Check your internet connection.";
						}
						else
						{
							validationText.text = "Error has occurred during verification. Try again.";
						}

						GuiGameController.HideProcessingDialog();
					} else
					{
						if (result.Result.HasField("status"))
						{
							// The status value is truncated to int and cast, so 3 maps to
							// InvalidCode; numbers outside the enum fall to the default branch.
							EmailVerificationStatus status = (EmailVerificationStatus)(int)result.Result["status"].n;
							switch (status)
							{
								case EmailVerificationStatus.Ok:
									codeField.text = string.Empty;

									// The processing dialog stays up until the sync callback runs,
									// whatever its result; then the dialog closes and the main
									// menu opens.
									LoggedUser.Current.SyncUserData((AzureServiceResult res) =>
									{
										GuiGameController.HideProcessingDialog();
										GuiGameController.Instance.ShowVerifyEmailDialog(false);
										MenuNavigationController.Instance.ChangeScreen(MenuScreens.MainMenu);
									});

									break;
								case EmailVerificationStatus.InvalidEmail:
									validationText.text = "Code was not generated!";
									GuiGameController.HideProcessingDialog();
									break;
								case EmailVerificationStatus.InvalidCode:
									validationText.text = "This code is invalid!";
									GuiGameController.HideProcessingDialog();
									break;
								case EmailVerificationStatus.CodeExpired:
									validationText.text = "This code is no longer valid!";
									GuiGameController.HideProcessingDialog();
									break;
								case EmailVerificationStatus.MaxAttemptsExeeded:
									validationText.text = "This code is no logner valid!";
									GuiGameController.HideProcessingDialog();
									break;
								default:
									validationText.text = "Unkown error!";
									GuiGameController.HideProcessingDialog();
									break;
							}
						} else
						{
							// A reply without a status field counts as a failed verification.
							validationText.text = "Error has occurred during verification. Try again.";
							GuiGameController.HideProcessingDialog();
						}
					}
				});
		} else
		{
			validationText.text = "Enter verificaiton code! If you dont have any, click on 'request code'.";
		}
	}
	#endregion
}
