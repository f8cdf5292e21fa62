/*
 * Runs a browser-based Facebook sign-in or account link through a backend service. A process token
 * from AzureServiceManager is saved to a file, and the OAuth dialog opens in the browser with that
 * token as state. A coroutine then polls the service every three seconds until it reports a final
 * status, and the saved file lets Start resume polling after the app restarts. Success either
 * loads the user and opens the main menu, or syncs user data and runs a stored callback when no
 * token comes back. Static methods reach the component through a field set in Start.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Persisted record of an unfinished sign-in; it holds only the token that the polling uses.
/// </summary>
[Serializable]
public class FacebookLoginProcess
{
    public string ProcessToken { get; set; }
}

public class FacebookIntegration : MonoBehaviour
{
    public string appId;

    public string redirectUri;

    public string permissions;

    /// <summary>
    /// Non-null while a sign-in is pending; IsInLoginProcess reads it, and each final status clears
    /// it.
    /// </summary>
    private string processToken;

    private const string FB_LOGIN_FILE = "fbi.gmb";

    private Coroutine authenticationCheckCorutine;

    private System.Action operationFinishCallback;

    /// <summary>
    /// Set in Start; every static member dereferences it, so all of them need a started component
    /// in the scene.
    /// </summary>
    private static FacebookIntegration instance;

    public static bool IsInLoginProcess
    {
        get
        {
            return instance.processToken != null;
        }
    }

    /// <summary>
    /// A saved file means a sign-in was left pending, e.g. while the user was in the browser, so
    /// the token is restored and polling resumes.
    /// </summary>
    private void Start()
    {
        instance = this;

        FacebookLoginProcess loginProcessData = FileStorage.LoadObjectFromFile<FacebookLoginProcess>(FB_LOGIN_FILE);
        if (loginProcessData != null)
        {
            // Cancelling the dialog deletes the file, stops polling and goes back to the sign-in
            // dialog.
            GuiGameController.ShowProcessingDialog("Signing in with Facebook...", delegate
            {
                FileStorage.Delete(FB_LOGIN_FILE);
                StopCoroutine(authenticationCheckCorutine);
                GuiGameController.ShowSignInDialog(true);
            });

            processToken = loginProcessData.ProcessToken;
            authenticationCheckCorutine = StartCoroutine(AuthenticationCheck());
        }
    }

    /// <summary>
    /// Shows a cancellable progress dialog, then asks the service for a process token. Only with a
    /// token does it save the token, open the browser and start polling; otherwise an error dialog
    /// leads back to sign-in.
    /// </summary>
    public static void LogIn()
    {
        GuiGameController.ShowProcessingDialog("Signing in with Facebook...", delegate
        {
            FileStorage.Delete(FB_LOGIN_FILE);
            instance.processToken = null;
            instance.StopCoroutine(instance.authenticationCheckCorutine);
            GuiGameController.ShowSignInDialog(true);
        });

        AzureServiceManager.InitiateFacebookLogin(delegate(string token)
        {
            Debug.Log("Process token received: " + (token != null));
            if (token != null)
            {
                instance.processToken = token;

                FileStorage.SaveObjectToFile<FacebookLoginProcess>(FB_LOGIN_FILE, new FacebookLoginProcess() { ProcessToken = token });
                // The token goes in the state parameter so the service can link the Facebook
                // redirect to this process; only the redirect URI is URL-escaped.
                Application.OpenURL(string.Format("https://www.facebook.com/dialog/oauth?client_id={0}&redirect_uri={1}&response_type=code&state={2}&scope={3}", instance.appId, WWW.EscapeURL(instance.redirectUri), token, instance.permissions));
                instance.authenticationCheckCorutine = instance.StartCoroutine(instance.AuthenticationCheck());
            }
            else
            {
                GuiGameController.ShowInformationDialog("Error", "Login failed.", delegate
                {
                    GuiGameController.ShowSignInDialog(true);
                });
            }
        });
    }

    /// <summary>
    /// Same flow as LogIn, but it starts a connect process and keeps callback for a success that
    /// returns no new Facebook token; a later call replaces an earlier callback that has not run.
    /// </summary>
    public static void ConnectAccountToFB(System.Action callback)
    {
        instance.operationFinishCallback = callback;

        GuiGameController.ShowProcessingDialog("Signing in with Facebook...", delegate
        {
            FileStorage.Delete(FB_LOGIN_FILE);
            instance.processToken = null;
            instance.StopCoroutine(instance.authenticationCheckCorutine);
            GuiGameController.ShowSignInDialog(true);
        });

        AzureServiceManager.InitiateFacebookConnect(delegate(string token)
        {
            Debug.Log("Process token received: " + (token != null));
            if (token != null)
            {
                instance.processToken = token;

                FileStorage.SaveObjectToFile<FacebookLoginProcess>(FB_LOGIN_FILE, new FacebookLoginProcess() { ProcessToken = token });
                Application.OpenURL(string.Format("https://www.facebook.com/dialog/oauth?client_id={0}&redirect_uri={1}&response_type=code&state={2}&scope={3}", instance.appId, WWW.EscapeURL(instance.redirectUri), token, instance.permissions));
                instance.authenticationCheckCorutine = instance.StartCoroutine(instance.AuthenticationCheck());
            }
            else
            {
                GuiGameController.ShowInformationDialog("Error", "Login failed.", delegate
                {
                    GuiGameController.ShowSignInDialog(true);
                });
            }
        });
    }

    /// <summary>
    /// Waits three seconds, then asks the service about the current token. Status 0 means still
    /// pending and starts another round, so polling goes on until another status, an error, or
    /// StopCoroutine from a cancel.
    /// </summary>
    private IEnumerator AuthenticationCheck()
    {
        yield return new WaitForSeconds(3.0f);
        AzureServiceManager.CheckFacebookAuthorizationProcess(processToken, delegate(AzureServiceResult result)
        {
            if (!result.HasError && result.Result.HasField("status"))
            {
                // Both fields are read before the switch; the token matters only in case 1, where
                // null selects the sync branch.
                int status = (int)result.Result["status"].n;
                string facebookToken = result.Result["token"].str;

                switch (status)
                {
                    case 0:
                        {
                            authenticationCheckCorutine = StartCoroutine(AuthenticationCheck());
                            break;
                        }
                    case 1:
                        {
                            // With a token, the user is loaded and saved, Photon reconnects and
                            // the main menu opens with menu music.
                            GuiGameController.ShowProcessingDialog("Getting user data...");
                            if (facebookToken != null)
                            {
                                AzureServiceManager.GetUser(facebookToken, delegate(AzureServiceResult userData)
                                {
                                    if (!userData.HasError)
                                    {

                                        LoggedUser.Current.LoadUser(facebookToken, userData.Result);
                                        LoggedUser.Current.UserData.FacebookToken = facebookToken;
                                        LoggedUser.Current.SaveUser();

                                        NetworkManager.Current.ReconnectToPhoton();

                                        GuiGameController.HideProcessingDialog(false);

                                        MenuNavigationController.Instance.NavigateToMainMenu();
                                        AudioManager.PlayBackroundContinuous(BackgroundClip.Menu1, null);
                                    }
                                    else
                                    {
                                        GuiGameController.ShowInformationDialog("Error", "Login failed.", delegate
                                        {
                                            GuiGameController.ShowSignInDialog(true);
                                        });
                                    }
                                });
                            }
                            else
                            {
                                // Without a token, the existing user data is synced, and the
                                // stored callback runs once, only on success.
                                LoggedUser.Current.SyncUserData(delegate(AzureServiceResult userData)
                                {
                                    if (!userData.HasError)
                                    {
                                        instance.OnOperationFinishCallabck();
                                        GuiGameController.HideProcessingDialog(false);
                                    }
                                    else
                                    {
                                        GuiGameController.ShowInformationDialog("Error", "Login failed.", null);
                                    }
                                });
                            }

                            // Runs right after the asynchronous request starts, not when it
                            // completes, so the pending state is cleared even if that request
                            // fails.
                            FileStorage.Delete(FB_LOGIN_FILE);
                            processToken = null;
                            break;
                        }
                    // Statuses 5 and 6 have their own messages; they and any unknown status end
                    // the process and clear the saved token.
                    case 5:
                        {
                            GuiGameController.ShowInformationDialog("Error", "Facebook account you log in with is already connected to different GMB account.", null);
                            FileStorage.Delete(FB_LOGIN_FILE);
                            processToken = null;
                            break;
                        }
                    case 6:
                        {
                            GuiGameController.ShowInformationDialog("Error", "Account is already connected to Facebook.", null);
                            FileStorage.Delete(FB_LOGIN_FILE);
                            processToken = null;
                            break;
                        }
                    default:
                        {
                            GuiGameController.ShowInformationDialog("Error", "Login failed. Status " + status, delegate
                            {
                                GuiGameController.ShowSignInDialog(true);
                            });

                            FileStorage.Delete(FB_LOGIN_FILE);
                            processToken = null;
                            break;
                        }
                }
            }
            else
            {
                // On a service error or a reply without a status, no further poll is scheduled and
                // only the error dialog is shown.
                GuiGameController.ShowInformationDialog("Error", "Login failed.", delegate
                {
                    GuiGameController.ShowSignInDialog(true);
                });
            }
        });
    }

    /// <summary>
    /// Runs the stored callback at most once and then clears it; with none stored, it does nothing.
    /// </summary>
    protected void OnOperationFinishCallabck()
    {
        if (operationFinishCallback != null)
        {
            operationFinishCallback();
            operationFinishCallback = null;
        }
    }
}
