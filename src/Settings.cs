/*
 * Keeps the player's persisted settings and periodically checks for a newer client version. On
 * Start the component becomes the shared instance, loads SettingsData from the settings file
 * (keeping defaults if nothing loads), raises onLoadSettings and starts a polling coroutine that
 * runs only while the player is out of a game and online. Each check asks the Azure service for
 * the latest version, stores and saves it on success, then compares it with the version parsed
 * from the serialized clientVersion string and hands the result to onUpdateCheck listeners.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Settings : MonoBehaviour {
    private const string SETTING_FILE = "settings.gmb";

    private static Settings instance;

    [SerializeField]
    private string clientVersion;

    [SerializeField]
    private int clientVersionCheckPeriod;

    private bool checkingVersion = false;
    private DateTime lastUpdateCheck;

    public UnityEvent onLoadSettings;

    public UpdateCheckEvent onUpdateCheck;

    private SettingsData settingsData = new SettingsData();

    public static Settings Instance {
        get {
            return instance;
        }
        set {
            instance = value;
        }
    }

    public SettingsData SettingsData {
        get {
            return settingsData;
        }
    }

    public Version ClientVersion {
        get;
        private set;
    }

    private void Awake() {
        // Awake runs before this component's Start, so ClientVersion exists before the coroutine's
        // first comparison.
        ClientVersion = new Version(clientVersion);
    }

    void Start() {
        // Instance is assigned here in Start, so code reading Settings.Instance before this Start
        // runs sees null unless something else set it.
        instance = this;
        LoadSettings();

        if(SettingsData.LatestClientVersion != null) {
            Debug.Log(SettingsData.LatestClientVersion.ToString());
        }

        StartCoroutine(CheckUpdateRutine());
    }

    public void SaveSettings() {
        FileStorage.SaveObjectToFile(SETTING_FILE, settingsData);
    }

    public void LoadSettings() {
        SettingsData lastSettings = FileStorage.LoadObjectFromFile<SettingsData>(SETTING_FILE);
        // A null load keeps the default-constructed data, so the sound levels fall back to the
        // ResetSoundToDefault values.
        if(lastSettings != null) {
            settingsData = lastSettings;
        }

        onLoadSettings.Invoke();
    }

    private IEnumerator CheckUpdateRutine() {
        while(true) {
            if(GameManager.GameState == GameManager.PlayerGameState.NotInGame && PhotonNetwork.offlineMode == false) {
                CheckUpdate();

                // CheckUpdate replies asynchronously, so this reads the time of an earlier
                // successful check; before any success it is DateTime.MinValue and the 60 second
                // retry applies. A recent success waits a full period, e.g. 30 minutes gives 1800
                // seconds.
                if(lastUpdateCheck.AddMinutes(clientVersionCheckPeriod) > DateTime.Now) {
                    yield return new WaitForSeconds((float)TimeSpan.FromMinutes(clientVersionCheckPeriod).TotalSeconds);
                } else {
                    yield return new WaitForSeconds(60);
                }
            } else {
                // While in a game or offline, the condition is re-tested every 5 seconds.
                yield return new WaitForSeconds(5);
            }
        }
    }

    public void CheckUpdate() {
        // checkingVersion blocks overlapping requests and is cleared only at the end of the
        // callback.
        if(checkingVersion) {
            return;
        }

        checkingVersion = true;

        AzureServiceManager.GetLatestVersion(delegate(AzureServiceResult result) {
            if(!result.HasError && result.Result.HasField("version")) {
                lastUpdateCheck = DateTime.Now;
                SettingsData.LatestClientVersion = new Version(result.Result["version"].str);
                SaveSettings();
            }

            // The comparison also runs after a failed request, using the previously stored
            // LatestClientVersion, which may come from disk or be null.
            UpdateInfo updateInfo = ClientVersion.CompareWithNewVersion(SettingsData.LatestClientVersion);

            onUpdateCheck.Invoke(updateInfo);

            checkingVersion = false;
        });
    }
}

[Serializable]
public class SettingsData {
    public SettingsData() {
        ResetSoundToDefault();
    }

    public float MasterVolume { get; set; }
    public float BackgroundVolume { get; set; }
    public float SFXVolume { get; set; }

    public bool FpsEnabled { get; set; }

    public Version LatestClientVersion { get; set; }

    public PhotonNetworkServers.Regions RegionServer { get; set; }

    public void ResetSoundToDefault() {
        MasterVolume = -12f;
        BackgroundVolume = -20f;
        SFXVolume = -5f;
    }
}

[Serializable]
public class UpdateCheckEvent : UnityEvent<UpdateInfo> {

}
