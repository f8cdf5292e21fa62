/*
 * Sends HTTP GET and POST requests through Unity's WWW to endpoints under baseAddress, with
 * serviceToken in a header. Each caller gets an AzureServiceResult holding either the parsed JSON
 * reply or the error. The static wrappers build the parameter list for one endpoint each; most
 * send at once, while UpdateSoloResults and CreateFeedback instead add items to a queue loaded in
 * Awake. A coroutine started in Start drains that queue periodically while a user is logged in, no
 * game is in progress and Photon is not in offline mode. Queue items are sent one at a time, each
 * reply starting the next, and a pass ends with a user data sync guarded by isProcessingQueue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;


public class AzureServiceManager : MonoBehaviour
{
    public enum HttpType
    {
        Get,
        Post
    }

    private static AzureServiceManager instance;

    /// <summary>
    /// ServiceCall appends the endpoint name directly, with no separator, so the trailing slash
    /// here is what divides the path.
    /// </summary>
    public string baseAddress = "https://mobile-service.example/api/";
    /// <summary>
    /// Sent as the X-ZUMO-APPLICATION header on every GET and POST request.
    /// </summary>
    public string serviceToken;

    /// <summary>
    /// Seconds between queue passes, counted from when a pass starts, because ProcessQueue returns
    /// before its requests finish.
    /// </summary>
    public float processingQueuePeriod;

    private AzureServiceManagerQueue queue;

    /// <summary>
    /// Set when a pass starts and cleared only when the chain of requests, and the final sync if
    /// any, ends.
    /// </summary>
    private bool isProcessingQueue;

    /// <summary>
    /// Builds a manager on a new GameObject when none is set; every static wrapper goes through
    /// here, so the first call creates it.
    /// </summary>
    public static AzureServiceManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("AzureServiceManager").AddComponent<AzureServiceManager>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Reading this through Instance creates the manager if none exists.
    /// </summary>
    public static bool IsProcessingQueue
    {
        get { return Instance.isProcessingQueue; }
    }

    /// <summary>
    /// Scans all queued items, whether or not a pass has reached them, and reports whether any
    /// belongs to userId.
    /// </summary>
    public static bool HasPendingTransactions(string userId)
    {
        for (int i = 0; i < Instance.queue.QueueItems.Count; i++)
        {
            if (Instance.queue.QueueItems[i].UserId == userId)
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// The queue coroutine runs for the life of this object; Start also sets instance for a manager
    /// that was placed in a scene.
    /// </summary>
    void Start()
    {
        instance = this;
      
        StartCoroutine(ProcessQueueCorutine());
        
    }

    private IEnumerator ProcessQueueCorutine()
    {

        while (true)
        {
            // While no user is logged in, a game is running or Photon is offline, the loop polls
            // again every ten seconds without touching the queue.
            if (LoggedUser.IsUserLogged)
            {
                if (GameManager.GameState != GameManager.PlayerGameState.GameInProggress && !PhotonNetwork.offlineMode)
                {
                    ProcessQueue();
                    yield return new WaitForSeconds(processingQueuePeriod);
                }
                else
                {
                    yield return new WaitForSeconds(10);
                }
            }
            else
            {
                yield return new WaitForSeconds(10);
            }

        }

    }

    /// <summary>
    /// Entry point for a pass; while a pass is still running, a second call does nothing.
    /// </summary>
    public void ProcessQueue()
    {
        if (isProcessingQueue)
        {
            return;
        }
        isProcessingQueue = true;
        ProcessQueueItems();
    }

    private void ProcessQueueItems()
    {
        // A null item, as for an empty queue, ends the pass here without the user data sync.
        AzureServiceManagerQueue.QueueItem queueItem = queue.CurrentItem();

        if (queueItem != null)
        {
            Debug.Log("Processing queue item. " + queue.QueueItems.Count);
            // Invalid items are removed for good rather than retried.
            if (queueItem.ValidateItem())
            {
                // Items queued by another user are skipped but kept, so they wait for a pass made
                // while that user is logged in.
                if (queueItem.UserId == LoggedUser.Current.UserData.PlayerId)
                {
                    // Copies the stored StringKeyValuePair entries into the KeyValuePair form
                    // ServiceCall takes, keeping their order.
                    KeyValuePair<string, string>[] data = new KeyValuePair<string, string>[queueItem.Data.Length];

                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = new KeyValuePair<string, string>(queueItem.Data[i].Key, queueItem.Data[i].Value);
                    }
                    ServiceCall(queueItem.Endpoint, result =>
                    {
                        // Only a successful reply removes the item; after an error it stays queued
                        // for a later pass while this pass moves on.
                        if (!result.HasError)
                        {
                            queue.RemoveCurrent();
                        }
                        else
                        {
                            Debug.Log("Processing queue item threw error.");
                        }
                        // Moving on only from inside the callback keeps exactly one queue request
                        // in flight at a time.
                        ProcessNextQueueItem();
                    },
                    queueItem.HttpType, data
                    );
                }
                else
                {
                    ProcessNextQueueItem();
                }
            }
            else
            {
                Debug.LogError("Item is not valid and will be removed.");
                queue.RemoveCurrent();
                ProcessNextQueueItem();
            }
        }
        else
        {
            isProcessingQueue = false;
        }
    }

    /// <summary>
    /// When NextItem returns true, the current item is processed at once, so skipped and invalid
    /// items chain synchronously, each adding a nested call. When no item remains and a user
    /// exists, the flag stays set until SyncUserData answers, so no new pass starts during the
    /// sync; the sync result itself is ignored.
    /// </summary>
    private void ProcessNextQueueItem()
    {
        if (queue.NextItem())
        {
            ProcessQueueItems();
        }
        else if (LoggedUser.Current != null)
        {
            LoggedUser.Current.SyncUserData(result =>
                {
                    isProcessingQueue = false;
                }
            );
        }
        else
        {
            // Without a current user there is nothing to sync, so the pass ends here.
            isProcessingQueue = false;
        }
    }


    public void Awake()
    {
        // Loaded here, not in Start, so a manager that Instance has just created has its queue at once.
        queue = AzureServiceManagerQueue.LoadQueue();
    }

    /// <summary>
    /// Call azure service
    /// </summary>
    private void ServiceCall(string endpoint, AzureServiceCallback callback, HttpType httpType, params KeyValuePair<string, string>[] serviceParams)
    {
        // GET parameter values are URL encoded into the query string.
        if (httpType == HttpType.Get)
        {
            // Example: pairs (processtoken, abc) and (id, 7) give "?processtoken=abc&id=7". Only
            // values are escaped, not keys, and an empty array leaves the query string empty.
            string params_string = string.Empty;
            if (serviceParams.Length > 0)
            {
                params_string = "?" + serviceParams[0].Key + "=" + WWW.EscapeURL(serviceParams[0].Value);
                for (int i = 1; i < serviceParams.Length; i++)
                {
                    params_string += "&" + serviceParams[i].Key + "=" + WWW.EscapeURL(serviceParams[i].Value);
                }
            }

            string address = baseAddress + endpoint + params_string;

            // Logs the full address, escaped parameter values included.
            Debug.Log(string.Format("Calling service endpoint:{0}", baseAddress + endpoint + params_string));


            // If the WWW constructor throws, finally starts nothing and the exception reaches the
            // caller, whose callback is then never invoked.
            WWW query = null;
            try
            {
                query = new WWW(address, null, new Dictionary<string, string>() { { "X-ZUMO-APPLICATION", serviceToken } });
            }
            finally
            {
                if (query != null)
                {
                    StartCoroutine(ProcessServiceCall(query, callback));
                }
            }


        }
        else if (httpType == HttpType.Post)
        {
            string address = baseAddress + endpoint;
            Debug.Log(string.Format("Calling service endpoint:{0}", baseAddress + endpoint));
            // Each parameter becomes a form field, and form.data is the encoded body sent with the
            // token header.
            WWWForm form = new WWWForm();

            for (int i = 0; i < serviceParams.Length; i++)
            {
                form.AddField(serviceParams[i].Key, serviceParams[i].Value);
            }

            WWW query = null;
            try
            {
                query = new WWW(address, form.data, new Dictionary<string, string>() { { "X-ZUMO-APPLICATION", serviceToken } });
            }
            finally
            {
                if (query != null)
                {
                    StartCoroutine(ProcessServiceCall(query, callback));
                }

            }
        }
    }

    /// <summary>
    /// Yielding the WWW waits until the request completes, so the callback always runs on a later
    /// frame, never inside ServiceCall.
    /// </summary>
    private IEnumerator ProcessServiceCall(WWW request, AzureServiceCallback callback)
    {
        yield return request;
        string result = request.text;
        // Any error reported in request.error goes to the callback with HasError set; a message
        // containing "Could not resolve host" also sets ConnectionUnavailable.
        if (!string.IsNullOrEmpty(request.error))
        {
            Debug.LogError(request.error);
            if (callback != null)
            {
                callback.Invoke(new AzureServiceResult() { HasError = true, ErrorMessage = request.error, ConnectionUnavailable = request.error.Contains("Could not resolve host") });
            }
        }
        else
        {
            JSONObject json_object = null;
            try
            {
                Debug.Log(string.Format("Service response:{0}", result));

                // If parsing throws, the catch below reports its message with HasError set.
                json_object = new JSONObject(result, false);

                if (callback != null)
                {
                    callback.Invoke(new AzureServiceResult() { Result = json_object });
                }
            }
            catch (Exception e)
            {

                Debug.LogError(e);
                Debug.LogError(e.Message);
                if (e.InnerException != null)
                {
                    Debug.LogError(e.InnerException.Message);
                }
                // A callback that throws has already had its answer, so only a parse failure calls it.
                if (callback != null && json_object == null)
                {
                    callback.Invoke(new AzureServiceResult() { HasError = true, ErrorMessage = e.Message });
                }
            }
        }



    }

    /// <summary>
    /// Converts a JSON value to text. NULL gives null, numbers and booleans use their default
    /// ToString, objects and arrays give their serialized text, and any other type gives the empty
    /// string.
    /// </summary>
    private string ToString(JSONObject jSONObject)
    {
        switch (jSONObject.type)
        {
            case JSONObject.Type.NULL:
                return null;
            case JSONObject.Type.STRING:
                return jSONObject.str;
            case JSONObject.Type.NUMBER:
                return jSONObject.n.ToString();
            case JSONObject.Type.OBJECT:
                return jSONObject.ToString();
            case JSONObject.Type.ARRAY:
                return jSONObject.ToString();
            case JSONObject.Type.BOOL:
                return jSONObject.b.ToString();
            default:
                return string.Empty;

        }
    }
    /// <summary>
    /// Logs a JSON tree depth-first; object keys and values are paired by index in keys and list.
    /// </summary>
    void accessData(JSONObject obj)
    {
        switch (obj.type)
        {
            case JSONObject.Type.OBJECT:
                for (int i = 0; i < obj.list.Count; i++)
                {
                    string key = obj.keys[i];
                    JSONObject j = obj.list[i];

                    Debug.Log("key: " + key);
                    accessData(j);
                }
                break;
            case JSONObject.Type.ARRAY:
                foreach (JSONObject j in obj.list)
                {
                    Debug.Log("array");
                    accessData(j);
                }
                break;
            case JSONObject.Type.STRING:
                Debug.Log("str: " + obj.str);
                break;
            case JSONObject.Type.NUMBER:
                Debug.Log("num: " + obj.n);
                break;
            case JSONObject.Type.BOOL:
                Debug.Log("bool:" + obj.b);
                break;
            case JSONObject.Type.NULL:
                Debug.Log("NULL");
                break;
        }
    }

    /// <summary>
    /// Sends the device id and a "model:name" device label, each part falling back to "unavailable"
    /// when null. The callback gets the returned processtoken string, or null on any error.
    /// </summary>
    public static void InitiateFacebookLogin(AzureServiceCallback<string> callback)
    {
        Instance.ServiceCall("initiatethirdparty", result =>
        {
            if (!result.HasError)
            {
                callback.Invoke(result.Result["processtoken"].str);
            }
            else
            {
                callback.Invoke(null);
            }

        },
        AzureServiceManager.HttpType.Post,
        new KeyValuePair<string, string>("deviceid", SystemInfo.deviceUniqueIdentifier),
        new KeyValuePair<string, string>("devicename", (SystemInfo.deviceModel ?? "unavailable") + ":" + (SystemInfo.deviceName ?? "unavailable"))
        );
    }

    /// <summary>
    /// Same endpoint as the login flow but also sends the current user's login token, so
    /// LoggedUser.Current must be set.
    /// </summary>
    public static void InitiateFacebookConnect(AzureServiceCallback<string> callback)
    {
        Instance.ServiceCall("initiatethirdparty", result =>
        {
            if (!result.HasError)
            {
                callback.Invoke(result.Result["processtoken"].str);
            }
            else
            {
                callback.Invoke(null);
            }

        },
        AzureServiceManager.HttpType.Post,
        new KeyValuePair<string, string>("logintoken", LoggedUser.Current.UserData.LoginToken),
        new KeyValuePair<string, string>("deviceid", SystemInfo.deviceUniqueIdentifier),
        new KeyValuePair<string, string>("devicename", (SystemInfo.deviceModel ?? "unavailable") + ":" + (SystemInfo.deviceName ?? "unavailable"))
        );
    }


    /// <summary>
    /// Sends the process token as a GET query parameter and passes the raw result through.
    /// </summary>
    public static void CheckFacebookAuthorizationProcess(string processToken, AzureServiceCallback callback)
    {
        Instance.ServiceCall("checkthirdparty", callback, HttpType.Get, new KeyValuePair<string, string>("processtoken", processToken));

    }

    /// <summary>
    /// Passes on only the logintoken from the reply, or null on error, so callers never see the
    /// error message.
    /// </summary>
    public static void AuthenticateUser(string email, string password, AzureServiceCallback<string> callback)
    {
        Instance.ServiceCall("loginUser", result =>
        {

            if (!result.HasError)
            {
                callback.Invoke(result.Result["logintoken"].str);
            }
            else
            {
                callback.Invoke(null);
            }
        },
        HttpType.Post,
        new KeyValuePair<string, string>("email", email),
        new KeyValuePair<string, string>("password", password),
        new KeyValuePair<string, string>("deviceid", SystemInfo.deviceUniqueIdentifier),
        new KeyValuePair<string, string>("devicename", (SystemInfo.deviceModel ?? "unavailable") + ":" + (SystemInfo.deviceName ?? "unavailable"))

        );
    }

    /// <summary>
    /// This and most wrappers below pass the caller's callback straight to ServiceCall, so it
    /// receives the full AzureServiceResult.
    /// </summary>
    public static void CreateNewAccount(string email, string password, AzureServiceCallback callback)
    {
        Instance.ServiceCall("createuser", callback, HttpType.Post, new KeyValuePair<string, string>("email", email), new KeyValuePair<string, string>("password", password));
    }

    public static void RequestPasswordReset(string email, AzureServiceCallback callback)
    {
        Instance.ServiceCall("resetpasswordrequest", callback, HttpType.Post, new KeyValuePair<string, string>("email", email));
    }

    public static void ResetUserPassword(string email, string password, string code, AzureServiceCallback callback)
    {
        Instance.ServiceCall("resetuserpassword", callback, HttpType.Post,
            new KeyValuePair<string, string>("email", email),
            new KeyValuePair<string, string>("password", password),
            new KeyValuePair<string, string>("code", code)

            );
    }

    public static void VerifyUserEmail(string loginToken, string code, AzureServiceCallback callback)
    {
        Instance.ServiceCall("verifyuseremail", callback, HttpType.Post,
            new KeyValuePair<string, string>("logintoken", loginToken),
            new KeyValuePair<string, string>("code", code)
            );
    }

    public static void RequestEmailVerificationCode(string loginToken, AzureServiceCallback callback)
    {
        Instance.ServiceCall("resendverificationemail", callback, HttpType.Post,
            new KeyValuePair<string, string>("logintoken", loginToken)
            );
    }


    public static void DisconnectDevice(string loginToken, AzureServiceCallback callback)
    {
        Instance.ServiceCall("disconnectdevice", callback, HttpType.Post,
            new KeyValuePair<string, string>("logintoken", loginToken)
            );
    }

    public static void GetUser(string loginToken, AzureServiceCallback callback)
    {
        Instance.ServiceCall("getUser", callback, HttpType.Post, new KeyValuePair<string, string>("logintoken", loginToken));
    }

    public static void GetUserFriends(string loginToken, AzureServiceCallback callback)
    {
        Instance.ServiceCall("getUserFriends", callback, HttpType.Post, new KeyValuePair<string, string>("logintoken", loginToken));
    }

    /// <summary>
    /// Passes the new run's id, or null on error.
    /// </summary>
    public static void CreateRun(string firstUserId, string secondUserId, AzureServiceCallback<string> callback)
    {
        Instance.ServiceCall("createrun", result =>
        {
            if (!result.HasError)
            {
                callback.Invoke(result.Result["id"].str);
            }
            else
            {
                callback.Invoke(null);
            }

        },
        HttpType.Post,
        new KeyValuePair<string, string>("userId1", firstUserId),
        new KeyValuePair<string, string>("userId2", secondUserId));

    }

    /// <summary>
    /// Sent at once, not queued. Floats use the invariant culture, so the decimal separator is
    /// always a dot: a distance of 12.5 is sent as "12.5" under any locale. isPrivate is sent as
    /// "1" or "0", and a null login token as an empty string.
    /// </summary>
    public static void UpdateResults(bool isPrivate, int bcCollected, string runId, string winnerId, float distance, float time, string runXmlData, AzureServiceCallback callback)
    {
        Instance.ServiceCall("updateresults", callback, HttpType.Post,
            new KeyValuePair<string, string>("runId", runId),
            new KeyValuePair<string, string>("winnerId", winnerId),
            new KeyValuePair<string, string>("runDistance", distance.ToString(CultureInfo.InvariantCulture)),
            new KeyValuePair<string, string>("runTime", time.ToString(CultureInfo.InvariantCulture)),
            new KeyValuePair<string, string>("bcCollected", bcCollected.ToString()),
            new KeyValuePair<string, string>("isPrivate", isPrivate ? "1" : "0"),
            new KeyValuePair<string, string>("runData", runXmlData),
            new KeyValuePair<string, string>("logintoken", LoggedUser.Current.UserData.LoginToken??string.Empty)


        );
    }

    /// <summary>
    /// Queued instead of sent, so it stays queued until a pass sends it successfully while this
    /// user is logged in. runDate records the queuing time in UTC, in the sortable
    /// yyyy-MM-ddTHH:mm:ss form, not the sending time. The stored login token can later be replaced
    /// by UpdateQueueUserLoginToken.
    /// </summary>
    public static void UpdateSoloResults(int runcost, int bcCollected, float distance, float time,string runXmlData)
    {
        Instance.queue.AddItem(new AzureServiceManagerQueue.QueueItem()
        {
            Endpoint = "updatesoloresults",
            HttpType = HttpType.Post,
            UserId = LoggedUser.Current.UserData.PlayerId,
            Data = new StringKeyValuePair[]
            {    
                new StringKeyValuePair("runDate", DateTime.UtcNow.ToString("s")),
                new StringKeyValuePair("seasonId", LoggedUser.Current.UserData.SeasonId??string.Empty),
                new StringKeyValuePair("runCost", runcost.ToString()),
                new StringKeyValuePair("bcCollected", bcCollected.ToString()),
                new StringKeyValuePair("logintoken", LoggedUser.Current.UserData.LoginToken??string.Empty),
                new StringKeyValuePair("runDistance", distance.ToString(CultureInfo.InvariantCulture)),
                new StringKeyValuePair("runTime", time.ToString(CultureInfo.InvariantCulture)),
                new StringKeyValuePair("runData", runXmlData)
            }
        }
            );
    }

    /// <summary>
    /// Queued like solo results; the date is taken at queuing time in UTC, and type and rating are
    /// sent as plain integer text.
    /// </summary>
    public static void CreateFeedback(int type, int rating, string description)
    {
        Instance.queue.AddItem(new AzureServiceManagerQueue.QueueItem()
        {
            Endpoint = "createfeedback",
            HttpType = HttpType.Post,
            UserId = LoggedUser.Current.UserData.PlayerId,
            Data = new StringKeyValuePair[]{
            new StringKeyValuePair("date", DateTime.UtcNow.ToString("s")), 
            new StringKeyValuePair("rating", rating.ToString()),
            new StringKeyValuePair("feedbacktype", type.ToString()),
            new StringKeyValuePair("description", description),
            new StringKeyValuePair("logintoken", LoggedUser.Current.UserData.LoginToken??string.Empty) 
            }
        });
    }

    /// <summary>
    /// An empty parameter array sends the GET with no query string.
    /// </summary>
    public static void GetLeaderBoard(AzureServiceCallback callback)
    {
        Instance.ServiceCall("leaderboard", callback, HttpType.Get, new KeyValuePair<string, string>[0]);
    }

    public static void ChangeUserNickname(string loginToken, string newNickname, AzureServiceCallback callback)
    {
        Instance.ServiceCall("changeusernickname", callback, HttpType.Post,
            new KeyValuePair<string, string>("logintoken", loginToken),
            new KeyValuePair<string, string>("nickname", newNickname)
            );
    }

    public static void GetLatestVersion(AzureServiceCallback callback)
    {
        Instance.ServiceCall("getlatestclientversion", callback, HttpType.Get, new KeyValuePair<string, string>[0]);
    }


    /// <summary>
    /// sinceDate is formatted with "s" exactly as given, with no conversion to UTC.
    /// </summary>
    public static void GetStoreItems(bool getWholeStore, DateTime sinceDate, AzureServiceCallback callback)
    {
        Instance.ServiceCall("getstoreitems", callback, HttpType.Post,
            new KeyValuePair<string, string>("logintoken", LoggedUser.Current.UserData.LoginToken),
            new KeyValuePair<string, string>("getwholestore", getWholeStore ? "1" : "0"),
            new KeyValuePair<string, string>("sincedate", sinceDate.ToString("s"))
        );
    }

    public static void GetUserItems(AzureServiceCallback callback)
    {
        Instance.ServiceCall("getuseritems", callback, HttpType.Post,
            new KeyValuePair<string, string>("logintoken", LoggedUser.Current.UserData.LoginToken)
        );
    }

    /// <summary>
    /// A null receipt id is sent as an empty string.
    /// </summary>
    public static void BuyStoreItem(string itemId, string receiptId, AzureServiceCallback callback)
    {
        Instance.ServiceCall("buystoreitem", callback, HttpType.Post,
            new KeyValuePair<string, string>("logintoken", LoggedUser.Current.UserData.LoginToken),
            new KeyValuePair<string, string>("itemid", itemId),
            new KeyValuePair<string, string>("receiptid", receiptId??string.Empty)
        );
    }

    public static void BuyStoreSet(string setId, string receiptId, AzureServiceCallback callback)
    {
        Instance.ServiceCall("buystoreset", callback, HttpType.Post,
            new KeyValuePair<string, string>("logintoken", LoggedUser.Current.UserData.LoginToken),
            new KeyValuePair<string, string>("setid", setId),
            new KeyValuePair<string, string>("receiptid", receiptId??string.Empty)
        );
    }

    public static void RedeemVoucher(string loginToken,string code, AzureServiceCallback callback)
    {
        Instance.ServiceCall("redeemVoucher", callback, HttpType.Post,
            new KeyValuePair<string, string>("logintoken", loginToken),
            new KeyValuePair<string, string>("code", code)
        );
    }

    public static void CreateFriendRequest(string nickname, string nickhashnumber, AzureServiceCallback callback)
    {
        Instance.ServiceCall("createfriendrequest", callback, HttpType.Post,
            new KeyValuePair<string, string>("logintoken", LoggedUser.Current.UserData.LoginToken),
            new KeyValuePair<string, string>("nickname", nickname),
            new KeyValuePair<string, string>("nickhashnumber", nickhashnumber)
        );
    }

    public static void AcceptFriendRequest(string notificationId, AzureServiceCallback callback)
    {
        Instance.ServiceCall("acceptfriendrequest", callback, HttpType.Post,
            new KeyValuePair<string, string>("logintoken", LoggedUser.Current.UserData.LoginToken),
            new KeyValuePair<string, string>("notificationid", notificationId)
        );
    }

    public static void DismissNotification(string notificationId, AzureServiceCallback callback)
    {
        Instance.ServiceCall("dismissnotification", callback, HttpType.Post,
            new KeyValuePair<string, string>("logintoken", LoggedUser.Current.UserData.LoginToken),
            new KeyValuePair<string, string>("notificationid", notificationId)
        );
    }

    public static void GetNotifications(AzureServiceCallback callback)
    {
        Instance.ServiceCall("getnotifications", callback, HttpType.Post,
            new KeyValuePair<string, string>("version", "2"),
            new KeyValuePair<string, string>("logintoken", LoggedUser.Current.UserData.LoginToken)
        );
    }

    public static void GetTournamentSeasonData(AzureServiceCallback callback)
    {
        Instance.ServiceCall("gettournamentseasondata", callback, HttpType.Post,
            new KeyValuePair<string, string>("logintoken", LoggedUser.Current.UserData.LoginToken)
        );
    }

    /// <summary>
    /// The action is sent as its integer text.
    /// </summary>
    public static void TournamentProcessInvite(string inviteId, int action, AzureServiceCallback callback)
    {
        Instance.ServiceCall("tournamentprocessinvite", callback, HttpType.Post,
            new KeyValuePair<string, string>("inviteId", inviteId),
            new KeyValuePair<string, string>("action", action.ToString()),
            new KeyValuePair<string, string>("logintoken", LoggedUser.Current.UserData.LoginToken)
        );
    }

    public static void GetUserRankPath(AzureServiceCallback callback)
    {
        Instance.ServiceCall("getuserrankpath", callback, HttpType.Post,
            new KeyValuePair<string, string>("logintoken", LoggedUser.Current.UserData.LoginToken)
        );
    }

    public static void InitiateDeviceVerification(string logintoken, AzureServiceCallback callback)
    {
        Instance.ServiceCall("initiatedeviceverification", callback, HttpType.Post,
            new KeyValuePair<string, string>("logintoken", logintoken),
            new KeyValuePair<string, string>("platform", "0")
        );
    }

    /// <summary>
    /// Every entry of verifyData is sent after the login token.
    /// </summary>
    public static void VerifyDevice(string logintoken, KeyValuePair<string, string>[] verifyData, AzureServiceCallback callback)
    {
        // Concat throws ArgumentNullException when verifyData is null.
        Instance.ServiceCall("verifydevice", callback, HttpType.Post,
            new[] { new KeyValuePair<string, string>("logintoken", logintoken) }.Concat(verifyData).ToArray()
        );
    }


  
    /// <summary>
    /// Replaces the logintoken value in every queued item of userId, every matching key included.
    /// Items without such a key stay unchanged, and the whole queue is then saved.
    /// </summary>
    public static void UpdateQueueUserLoginToken(string userId, string logintoken)
    {
        for (int i = 0; i < Instance.queue.QueueItems.Count; i++)
        {
            if (Instance.queue.QueueItems[i].UserId == userId)
            {
                for (int j = 0; j < Instance.queue.QueueItems[i].Data.Length; j++)
                {
                    if (Instance.queue.QueueItems[i].Data[j].Key == "logintoken")
                    {
                        Instance.queue.QueueItems[i].Data[j] = new StringKeyValuePair("logintoken", logintoken);
                    }
                }
            }
        }

        Instance.queue.SaveQueue();
    }

    /// <summary>
    /// Clears the static reference, so a later Instance access builds a new manager.
    /// </summary>
    public void OnApplicationQuit()
    {
        instance = null;
    }


}

/// <summary>
/// Error results carry HasError and ErrorMessage with no Result, and successful ones carry the
/// parsed Result. ConnectionUnavailable is set only for a WWW error whose text names an unresolved
/// host.
/// </summary>
public class AzureServiceResult
{

    public bool ConnectionUnavailable
    {
        get;
        set;
    }
    public bool HasError
    {
        get;
        set;
    }
    public string ErrorMessage
    {
        get;
        set;
    }
    public JSONObject Result
    {
        get;
        set;
    }
}
