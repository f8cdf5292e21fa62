/*
 * Keeps the client connected to Photon. Start publishes a "loaded" = false player property, sets
 * send rates and log level, and begins reconnecting. One Reconnect coroutine, guarded by the
 * reconecting flag, retries every 3 seconds while not connected. It authenticates with the
 * logged-in user's token, connects to either the best server or the region chosen in settings, and
 * runs any one-shot callback once connected. Disconnect, connection failure and resuming from
 * pause restart it, while a custom authentication failure flagging another device blocks
 * reconnection until OtherDeviceDisconnected clears it.
 */
using Photon;
using System.Collections;
using UnityEngine;
using ExitGames.Client.Photon;

public class NetworkManager : Photon.PunBehaviour
{
    // True if user logged to the game on the other device.
    private bool connectedOnOtherDevice = false;
    // True if is connecting or reconnecting.
    private bool reconecting = false;

    private UnityEngine.Events.UnityAction reconnectCallback;

    /// <summary>
    /// Set in Start to the most recently started instance.
    /// </summary>
    private static NetworkManager _current;   

    /// <summary>
    /// Retruns true if game is connected to network.
    /// </summary>
    public static bool IsConnected
    {
        // Offline mode counts as not connected.
        get { return PhotonNetwork.connected && !PhotonNetwork.offlineMode; }
    }

    public static NetworkManager Current
    {
        get
        {
            return _current;
        }
    }
    
    public PhotonNetworkServers.Regions ConnectedToRegion { get; private set; }

    public bool IsReconnecting
    {
        get { return reconecting; }
    }

    public bool IsConnectedOnOtherDevice
    {
        get { return connectedOnOtherDevice; }
    }

    // Use this for initialization
    void Start()
    {
        _current = this;

        ExitGames.Client.Photon.Hashtable initialStatus = new ExitGames.Client.Photon.Hashtable();
        initialStatus.Add("loaded", false);
        PhotonNetwork.SetPlayerCustomProperties(initialStatus);
        PhotonNetwork.autoJoinLobby = true;
        PhotonNetwork.logLevel = PhotonLogLevel.ErrorsOnly;
        // 22 sends per second for both regular and serialized updates.
        PhotonNetwork.sendRate = 22;
        PhotonNetwork.sendRateOnSerialize = 22;
        ReconnectToPhoton();
    }

    private IEnumerator CheckConnection()
    {
        while (true)
        {
            Debug.Log(string.Format("Connected:{3}, Pun: {0}, Photon:{1}, PhotonPeer: {2}", PhotonNetwork.connectionState.ToString(), PhotonNetwork.connectionStateDetailed.ToString(), PhotonNetwork.networkingPeer.PeerState.ToString(), IsConnected));
            yield return new WaitForSeconds(1f);
        }
    }

    private void StartReconnect()
    {
        // Prevents a second coroutine while one is running, and blocks reconnection entirely once
        // another device has been flagged.
        if (!reconecting && !connectedOnOtherDevice)
        {
            reconecting = true;
            StartCoroutine(Reconnect());
        }
    }

    private IEnumerator Reconnect()
    {
        while(!IsConnected)
        {
            // Attempts start only from an idle state, so an attempt already in progress is not
            // restarted.
            if (!PhotonNetwork.offlineMode && (PhotonNetwork.connectionState == ConnectionState.Disconnected || PhotonNetwork.connectionState == ConnectionState.InitializingApplication))
            {
                // Without a logged-in, email-verified user nothing is attempted, but the loop
                // keeps polling every 3 seconds.
                if (LoggedUser.Current != null && LoggedUser.Current.IsLogged && LoggedUser.Current.UserData.EmailVerified && !connectedOnOtherDevice)
                {
                    Debug.Log("Reconnecting to photon network.");

                    PhotonNetwork.AuthValues = new AuthenticationValues();
                    PhotonNetwork.AuthValues.AddAuthParameter("logintoken", LoggedUser.Current.UserData.LoginToken);
                    PhotonNetwork.AuthValues.AuthType = CustomAuthenticationType.Custom;
                    PhotonNetwork.autoJoinLobby = true;

                    var region = Settings.Instance.SettingsData.RegionServer;

                    if (region == PhotonNetworkServers.Regions.AUTO)
                    {
                        // The result only says whether the connection was started, and
                        // ConnectedToRegion records the requested region, AUTO here.
                        bool result = PhotonNetwork.ConnectUsingSettings(Settings.Instance.ClientVersion.MainVersion.ToString());

                        if (result)
                        {
                            ConnectedToRegion = region;
                        }

                        Debug.Log("Connected to best server result:" + result);
                    }
                    else
                    {
                        bool result = PhotonNetwork.ConnectToRegion(PhotonNetworkServers.GetRegionToken(region), Settings.Instance.ClientVersion.MainVersion.ToString());

                        if (result)
                        {
                            ConnectedToRegion = region;
                        }

                        Debug.Log("Connected to " + PhotonNetworkServers.GetRegionName(region) + " server result:" + result);
                    }
                }
                
            }

            yield return new WaitForSeconds(3);
        }

        // Cleared only once connected, and the callback runs once and is then dropped.
        reconecting = false;

        if (reconnectCallback != null)
        {
            reconnectCallback();
            reconnectCallback = null;
        }
    }


    /// <summary>
    /// When user connect on other device.
    /// </summary>
    /// <param name="debugMessage"></param>
    public override void OnCustomAuthenticationFailed(string debugMessage)
    {
        // Only this debug message sets the flag, which stops all further reconnects.
        if(debugMessage == "4")
        {
            connectedOnOtherDevice = true;
        }
    }

    private void OnDisconnectedFromPhoton()
    {
        Debug.Log("OnDisconnectedFromPhoton");
        StartReconnect();
    }

    // This will be called if OnCustomAuthenticationFailed didnt called.
    private void OnFailedToConnectToPhoton()
    {
        Debug.Log("OnFailedToConnectToPhoton");
        StartReconnect();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Resuming triggers a reconnect, and pausing does nothing.
        if (!pauseStatus)
        {
            StartReconnect();
        }
    }

    public void OtherDeviceDisconnected()
    {
        connectedOnOtherDevice = false;
    }

    public void ReconnectToPhoton()
    {
        PhotonNetwork.offlineMode = false;
        StartReconnect();
    }

    public void ReconnectToPhoton(UnityEngine.Events.UnityAction callback)
    {
        PhotonNetwork.offlineMode = false;
        PhotonNetwork.Disconnect();
        PhotonNetwork.OverrideBestCloudServer(CloudRegionCode.none);
        // If a Reconnect loop is already running, StartReconnect does nothing, but this callback
        // still runs when that loop connects, replacing any earlier callback.
        reconnectCallback = callback;
        StartReconnect();
    }

    public void GoOffline()
    {
        PhotonNetwork.Disconnect();
        // While offline, a running Reconnect loop keeps polling without attempting anything until
        // ReconnectToPhoton clears offline mode.
        PhotonNetwork.offlineMode = true;
    }

    void FixedUpdate()
    {

    }


    // Update is called once per frame
    void Update()
    {

    }
}
