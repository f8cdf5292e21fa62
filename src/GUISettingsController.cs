/*
 * Runs the settings panel. BindValues copies stored settings and account details into the sliders,
 * toggle, texts and buttons. Each volume handler writes its slider value back to the settings and
 * asks AudioManager to apply it, storing -80 when the slider is at its minimum. FixedUpdate shows
 * the disconnect button only while NetworkManager reports a connection. ChangeNickname and
 * ConnectToFacebook call BindValues again so the panel reflects the result.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUISettingsController : MonoBehaviour 
{
    public Slider masterVolumeSlider;
    public Slider masterVolumeSlider2;
    public Slider backgroundVolumeSlider;
    public Slider sfxVolumeSlider;
    public Toggle fpsCounterToggle;
    public Text nicknameText;
    public Text facebookText;
    public Text clientVersionText;

    public Button facebookConnectButton;

    [SerializeField]
    private Button verifyEmailButton;

    [SerializeField]
    private Button disconnectDeviceButton;

    public FpsCounter fpsCounterObject;

    void Start() 
    {
        this.clientVersionText.text = Settings.Instance.ClientVersion.ToString();
    }

    void FixedUpdate() 
    {
        // Only toggles the button when its state differs from the connection state.
        if (this.disconnectDeviceButton.gameObject.activeSelf != NetworkManager.IsConnected) 
        {
            this.disconnectDeviceButton.gameObject.SetActive(NetworkManager.IsConnected);    
        }
    }

    public void ChangeVolume(float value)
    {
        // At the slider minimum, -80 is stored instead of the slider value; any other position is
        // stored as it is.
        if (value == masterVolumeSlider.minValue) {
            Settings.Instance.SettingsData.MasterVolume = -80f;
        }
        else 
        {
            Settings.Instance.SettingsData.MasterVolume = value;    
        }
        AudioManager.Instance.SetMasterVolumeFromSettings();
    }

    public void ChangeBackgroundVolume(float value)
    {
        if (value == backgroundVolumeSlider.minValue) {
            Settings.Instance.SettingsData.BackgroundVolume = -80f;
        }
        else 
        {
            Settings.Instance.SettingsData.BackgroundVolume = value;    
        }
        AudioManager.Instance.SetBackgroundVolumeFromSettings();
    }

    public void ChangeSfxVolume(float value)
    {
        if (value == sfxVolumeSlider.minValue) {
            Settings.Instance.SettingsData.SFXVolume = -80f;
        }
        else 
        {
            Settings.Instance.SettingsData.SFXVolume = value;    
        }
        AudioManager.Instance.SetSFXVolumeFromSettings();
    }

    public void ChangeFpsCounter(bool visible) {
        Settings.Instance.SettingsData.FpsEnabled = visible;
        fpsCounterObject.SetFpsCounterFromSettings();
    }

    public void BindValues()
    {
        // Slider.value clamps to the slider range, so a stored -80 below it shows as minValue,
        // which the handlers map back to -80. Setting the value raises onValueChanged when it
        // changes, so any handler wired to these sliders runs here too.
        this.masterVolumeSlider.value = Settings.Instance.SettingsData.MasterVolume;
        this.masterVolumeSlider2.value = Settings.Instance.SettingsData.MasterVolume;
        this.backgroundVolumeSlider.value = Settings.Instance.SettingsData.BackgroundVolume;
        this.sfxVolumeSlider.value = Settings.Instance.SettingsData.SFXVolume;
        this.fpsCounterToggle.isOn = Settings.Instance.SettingsData.FpsEnabled;
        // An empty nickname is shown as "-".
        this.nicknameText.text = string.IsNullOrEmpty(LoggedUser.Current.UserData.PlayerNick) ? "-" : LoggedUser.Current.UserData.PlayerNick;
        this.facebookText.text = !string.IsNullOrEmpty(LoggedUser.Current.UserData.FacebookId) ? "Connected" : "Not connected";
        // The connect button is shown only while no Facebook id is stored.
        this.facebookConnectButton.gameObject.SetActive(string.IsNullOrEmpty(LoggedUser.Current.UserData.FacebookId));
        this.verifyEmailButton.gameObject.SetActive(!LoggedUser.Current.UserData.EmailVerified);
    }

    /// <summary>
    /// The nickname is set locally and shown before the service call, and set back if the call
    /// fails. An unchanged name makes no call.
    /// </summary>
    public void ChangeNickname(InputField nicknameInput)
    {
        if (LoggedUser.Current.UserData.PlayerNick != nicknameInput.text)
        {
            string previousNick = LoggedUser.Current.UserData.PlayerNick;
            LoggedUser.Current.UserData.PlayerNick = nicknameInput.text;
            // Rebinding shows the new nickname before the service replies.
            this.BindValues();

            AzureServiceManager.ChangeUserNickname(
                LoggedUser.Current.UserData.LoginToken,
                LoggedUser.Current.UserData.PlayerNick,
                new AzureServiceCallback(delegate(AzureServiceResult result) 
                    { 
                        if (!result.HasError) {
                            // During the tutorial a successful change advances the SetNickName
                            // step, and a failed one re-initializes it.
                            if (LoggedUser.Current.UserData.TutorialActive)
                            {
                                GameTutorialManager.Instance.ProcessTutorialStep(GameTutorialManager.TutorialStepEnum.SetNickName);
                            }
                            GuiGameController.Instance.ShowChangeNicknameDialog(false);
                            // The returned numeric hash is prefixed with "#", so 1234 becomes
                            // "#1234", and the user is saved with it.
                            LoggedUser.Current.UserData.PlayerNickHash = "#" + result.Result["nicknamehash"].n.ToString();
                            LoggedUser.Current.SaveUser();
                        }
                        else
                        {
                            LoggedUser.Current.UserData.PlayerNick = previousNick;
                            this.BindValues();
                            if (LoggedUser.Current.UserData.TutorialActive)
                            {
                                GameTutorialManager.Instance.ReInitializeTutorialStep(GameTutorialManager.TutorialStepEnum.SetNickName);
                            }
                        }
                    }
                )
            );
        }
    }

    public void ConnectToFacebook()
    {
        FacebookIntegration.ConnectAccountToFB(delegate()
            {
                // The panel is rebound after the Facebook connect call completes.
                this.BindValues();
            }
        );
    }
}
