/*
 * Drives the sign-in, account creation and password reset forms. Each public method reads its
 * input fields, checks them locally and writes any problem to that form's validation text. Only
 * valid input shows the processing dialog and starts an asynchronous AzureServiceManager call,
 * whose callback reports the outcome. Signing in takes two calls, one for a login token and one
 * for the user data. Both account creation and a successful reset end by copying the new
 * credentials into the sign-in fields and calling LogInWithEmail, so that method is the single way
 * into a session.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class GUILoginController : MonoBehaviour 
{
    /// <summary>
    /// Public sign-in fields; CreateNewAccount and ResetPassword also write to them before logging
    /// in.
    /// </summary>
    public InputField emailField;
    public InputField passwordField;
    public Text loginValidation;

    [SerializeField] private InputField newEmailField;
    [SerializeField] private InputField newPasswordField;
    [SerializeField] private Text newAccountValidation;
    
    [SerializeField] private InputField resetEmailField;
    [SerializeField] private InputField resetCodeField;
    [SerializeField] private InputField resetPasswordField;
    [SerializeField] private Text resetPasswordValidation;
    
    public void LogInWithEmail()
    {
        // Cleared first so a message from an earlier attempt does not stay beside the new one.
        this.loginValidation.text = string.Empty;
        GuiGameController.ShowProcessingDialog("Logging in...");
        AzureServiceManager.AuthenticateUser(
            this.emailField.text, 
            this.passwordField.text,
            (loginToken) =>
            {
                // All three password fields are cleared as soon as authentication answers, whether
                // it succeeded or not, so after a failed attempt the password must be typed again.
                this.newPasswordField.text = string.Empty;
                this.passwordField.text = string.Empty;
                this.resetPasswordField.text = string.Empty;
                
                if (!string.IsNullOrEmpty(loginToken)) // if authenticated get user data
                {                     
                    GuiGameController.ShowProcessingDialog("Getting user data...");
                    AzureServiceManager.GetUser(loginToken, (result) =>
                    { // login sequence is successfull
						
                        // On a user-data error the sign-in dialog shows again with a message.
                        if (!result.HasError) 
						{
                            LoggedUser.Current.LoadUser(loginToken, result.Result);
                            LoggedUser.Current.SaveUser();
							NetworkManager.Current.ReconnectToPhoton();

							// Only on this path is the processing dialog hidden and the menu music
							// started; every failure path goes back to the sign-in dialog instead.
							GuiGameController.HideProcessingDialog(false);
							AudioManager.PlayBackroundContinuous(BackgroundClip.Menu1, null);
						}
                        else
                        {
                            this.loginValidation.text = "Unable to get user data. Try again.";
                            GuiGameController.ShowSignInDialog(true);
                        }
                    });
                }
                else 
                {
                    // An empty or null token is reported as a wrong email or password; no separate
                    // message exists here for a lost connection.
                    this.loginValidation.text = "Invalid user email or password.";
                    GuiGameController.ShowSignInDialog(true);
                }
            });
    }

    public void LogOut() 
	{
		LoggedUser.Current.SignOut();
    }
    
    public void CreateNewAccount()
    {
        var emailFormat = new Regex(@"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$");
        // Checks run in a fixed order (email present, email format, then password length), and
        // only the first failing one is reported.
        if (!string.IsNullOrEmpty(this.newEmailField.text)) 
        {
            if (emailFormat.IsMatch(this.newEmailField.text))
            {
                // A password needs at least 6 characters, so abc12 is rejected before any request
                // is sent.
                if (!string.IsNullOrEmpty(this.newPasswordField.text) && this.newPasswordField.text.Length >= 6)
                {
                    GuiGameController.ShowProcessingDialog("Creating new account...");
					AzureServiceManager.CreateNewAccount(
                        this.newEmailField.text, 
                        this.newPasswordField.text,
                        (result) =>
                        {
                            // HasError covers a failed request; a request that reached the service
                            // but was refused is reported through an ERRORCODE field in the result
                            // instead.
                            if (result.HasError) {
                                if (result.ConnectionUnavailable) {
                                    this.newAccountValidation.text = "Unable to connect. Check your internet connection.";
                                }
                                else {
									this.newAccountValidation.text = "Error has occured during account creation. Try again.";
								}
                                GuiGameController.HideProcessingDialog();
                            }
                            else
                            {
                                // error returned
                                if(result.Result.HasField("ERRORCODE") && result.Result["ERRORCODE"].str == "1")
                                {
                                    // Reached when ERRORCODE is the string 1; any other ERRORCODE
                                    // value falls to the generic message below.
                                    this.newAccountValidation.text = "User with this email address already exits!";
                                    GuiGameController.HideProcessingDialog();
                                }
                                else if(result.Result.HasField("ERRORCODE"))
                                {
                                    this.newAccountValidation.text = "Unkown error!";
                                    GuiGameController.HideProcessingDialog();
                                }
                                else
                                {
                                    // Without an ERRORCODE the account counts as created, and the
                                    // new credentials are copied into the sign-in form so
                                    // LogInWithEmail signs the user straight in; that call then
                                    // clears the password fields.
                                    this.emailField.text = this.newEmailField.text;
                                    this.passwordField.text = this.newPasswordField.text;
                                    this.LogInWithEmail();
                                }
                            }
                        });
                }
                else
                {
                    this.newAccountValidation.text = "Password must have at least 6 characters.";
                }
            }
            else
            {
                this.newAccountValidation.text = "Input email is not in correct format! Verification code will be send to this email.";
            }
        }
        else
        {
            this.newAccountValidation.text = "Enter email address. Verification code will be send to this email.";
        }
    }

    public void CopyEmailAddressToPasswordResetAddress() 
    {
        // Prefills the reset form with whatever is in the sign-in email field.
        this.resetEmailField.text = this.emailField.text;
    }

    public void RequestResetPasswordCode() 
    {
        // Same email pattern as in CreateNewAccount.
        var emailFormat = new Regex(@"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$");
        if (!string.IsNullOrEmpty(this.resetEmailField.text)) 
        {
            if (emailFormat.IsMatch(this.resetEmailField.text))
            {
                GuiGameController.ShowProcessingDialog("Requesting password reset code...");
                AzureServiceManager.RequestPasswordReset(
                    this.resetEmailField.text,
                    (result) =>
                    {
                        // Any request error, a lost connection included, is shown as an invalid
                        // address.
                        if (result.HasError)
                        {
                            this.resetPasswordValidation.text = "Invalid email address.";
                            GuiGameController.HideProcessingDialog();
                        }
                        else
                        {
                            // Clears any old code and message so the form is ready for the code
                            // sent by email.
                            this.resetCodeField.text = string.Empty;
                            this.resetPasswordValidation.text = string.Empty;
                            GuiGameController.ShowInformationDialog(
                                "Verification code", 
                                "We have sent the verification code to your email address. It should arrive in few minutes if not maybe check your junk mail or try again.",
                                new InformationDialogCallback(() =>
                                {
                                    // Closing the information dialog opens the sign-in dialog
                                    // again.
                                    GuiGameController.ShowSignInDialog(true);
                                })
                            );
                        }
                    });
            }
            else
            {
                this.resetPasswordValidation.text = "Input email is not in correct format!";
            }
        }
        else
        {
            this.resetPasswordValidation.text = "Enter email address.";
        }
    }

    public void ResetPassword()
    {
        var emailFormat = new Regex(@"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$");
        // Validation runs in this order: email present, email format, code present, then a new
        // password of at least 6 characters. The first failure sets the message, and no request is
        // sent.
        if (!string.IsNullOrEmpty(this.resetEmailField.text)) 
        {
            if (emailFormat.IsMatch(this.resetEmailField.text))
            {
                if (!string.IsNullOrEmpty(this.resetCodeField.text))
                {
                    if (!string.IsNullOrEmpty(this.resetPasswordField.text) && this.resetPasswordField.text.Length >= 6)
                    {
                        GuiGameController.ShowProcessingDialog("Requesting password reset...");
                        AzureServiceManager.ResetUserPassword(
                            this.resetEmailField.text,
                            this.resetPasswordField.text,
                            this.resetCodeField.text,
                            (result) =>
                            {
                                // As in CreateNewAccount, HasError means a failed request, split
                                // into no connection and anything else.
                                if (result.HasError) {
                                    if (result.ConnectionUnavailable) {
                                        this.resetPasswordValidation.text = "Unable to connect. Check your internet connection.";
                                    }
                                    else {
										this.resetPasswordValidation.text = "Error has occurred during password reset. Try again.";
									}
                                    GuiGameController.HideProcessingDialog();
                                }
                                else if(result.Result.HasField("status"))
                                {
                                    // The status arrives as a number and is cast to int and then
                                    // to the enum, so 3 becomes InvalidCode; values outside 1 to
                                    // 5, 0 included, reach the default branch.
                                    var status = (ResetPasswordStatus)(int)result.Result["status"].n;
                                    switch (status)
                                    {
                                        case ResetPasswordStatus.Ok:
                                            this.resetPasswordValidation.text = string.Empty;
                                            // The reset email and new password become the sign-in
                                            // credentials, and the reset fields are cleared before
                                            // LogInWithEmail starts the normal two-step sign-in.
                                            this.emailField.text = this.resetEmailField.text;
                                            this.passwordField.text = this.resetPasswordField.text;
                                            this.resetPasswordField.text = string.Empty;
                                            this.resetCodeField.text = string.Empty;
                                            LogInWithEmail();
                                            break;
                                        case ResetPasswordStatus.InvalidEmail:
                                            this.resetPasswordValidation.text = "Email address is invalid or code was not generated for user!";
                                            GuiGameController.HideProcessingDialog();
                                            break;
                                        case ResetPasswordStatus.InvalidCode:
                                            this.resetPasswordValidation.text = "This code is invalid!";
                                            GuiGameController.HideProcessingDialog();
                                            break;
                                        case ResetPasswordStatus.CodeExpired:
                                            this.resetPasswordValidation.text = "This code is no longer valid!";
                                            GuiGameController.HideProcessingDialog();
                                            break;
                                        case ResetPasswordStatus.MaxAttemptsExeeded:
                                            // An exceeded attempt count is shown to the user the
                                            // same way as an expired code.
                                            this.resetPasswordValidation.text = "This code is no logner valid!";
                                            GuiGameController.HideProcessingDialog();
                                            break;
                                        default:
                                            this.resetPasswordValidation.text = "Unkown error!";
                                            GuiGameController.HideProcessingDialog();
                                            break;
                                    }
                                }
                                else 
                                {
                                    // A successful reply without a status field is treated like a
                                    // failed reset.
                                    this.resetPasswordValidation.text = "Error has occurred during password reset. Try again.";
                                    GuiGameController.HideProcessingDialog();
                                }
                            }
                        );
                    }
                    else
                    {
                        this.resetPasswordValidation.text = "Password must have at least 6 characters.";
                    }
                }
                else
                {
                    this.resetPasswordValidation.text = "Enter verificaiton code! If you dont have any, click on 'request code'.";
                }
                
            }
            else
            {
                this.resetPasswordValidation.text = "Input email is not in correct format!";
            }
        }
        else
        {
            this.resetPasswordValidation.text = "Enter email address.";
        }
    }

    /// <summary>
    /// Numeric codes from the reset reply's status field; numbering starts at 1, so 0 has no
    /// member.
    /// </summary>
    public enum ResetPasswordStatus 
    {
        Ok = 1,
        InvalidEmail = 2,
        InvalidCode = 3,
        CodeExpired = 4,
        MaxAttemptsExeeded = 5
    }
}
