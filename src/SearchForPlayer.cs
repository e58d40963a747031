/*
 * Runs matchmaking. On wake it shows the player's profile, fetched fresh first when the new-game
 * flag is set, then registers on the game socket and sends a search event. A game-start message
 * fills in the opponent from whichever side is not the player and loads the game scene a second
 * later. A server error starts a thread that repeats the search every 9 seconds. A 45 second
 * countdown ends the search with a failure popup; losing the internet pauses it, and once back, a
 * thread polls connectivity and restarts the search.
 */
using System;
using System.Collections;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SearchForPlayer : MonoBehaviour
{
    #region Private Variables

    /// <summary>
    /// Set once an opponent arrives or the search times out. It stops the countdown and the search
    /// retry loop.
    /// </summary>
    private bool isOppFound;
    private bool isTimerStop;
    private bool isNetworkDisconnected;
    private int retryCount;
    private float searchTimer;
    /// <summary>
    /// retry repeats the search after a server error, and retryThread waits for connectivity. Both
    /// are created unstarted in InitializeAssets, so their first IsAlive check is false and lets
    /// them be replaced and started.
    /// </summary>
    private Thread retry;
    private Thread retryThread;
    private Animator oppPlayerProfilePictureAnimator;
    private UserDetailResponse response;

    #endregion Private Variables

    #region First Player Variables
    [Header("First Player Data")]
    [SerializeField]
    private Text playerName;
    [SerializeField]
    private Text playerElo;
    [SerializeField]
    private GameObject playerEloText;
    [SerializeField]
    private Text playerCountry;
    [SerializeField]
    private GameObject playerFlag;
    [SerializeField]
    private Image playerProfilePicture;
    #endregion

    #region Opp Player Variables
    [Header("Opp Player Data")]
    [SerializeField]
    private Text oppPlayerName;
    [SerializeField]
    private Text oppPlayerElo;
    [SerializeField]
    private GameObject oppEloText;
    [SerializeField]
    private Text oppPlayerCountry;
    [SerializeField]
    private GameObject oppPlayerFlag;
    [SerializeField]
    private Image oppPlayerProfilePicture;
    #endregion

    #region Other Required Variables

    [Header("Search Failed Popup")]
    [SerializeField]
    private GameObject serachFailedPopup;
    [SerializeField]
    private GameObject searchLoader;

    [Header("Internet Popup")]
    [SerializeField]
    private GameObject internetPopup;

    #endregion

    #region MonoBehaviour Functions

    public void Awake()
    {
        InitializeAssets();
    }

    public void Update()
    {
        if (!isOppFound && !isTimerStop)
        {
            // The cast binds before %, so from a 45 s start this is the whole seconds left. It
            // reaches 0 once under 1 second remains, about 44 seconds in if never paused.
            int timerInSeconds = (int) searchTimer % 60;
            if (timerInSeconds == 0)
            {
                isOppFound = true;
                oppPlayerProfilePictureAnimator.enabled = false;
                searchLoader.GetComponent<Animator>().enabled = false;
                // Timeout: closes the socket and shows the failure popup. isOppFound was set just
                // above, so this branch and the retry loop stop.
                SocketFactory.CloseSocket();
                serachFailedPopup.SetActive(true);
            }
            searchTimer -= Time.deltaTime;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (!internetPopup.activeInHierarchy)
                internetPopup.SetActive(true);
            // With no connection the countdown freezes and the popup stays up until a carrier or
            // LAN connection is reported.
            isTimerStop = true;
            isNetworkDisconnected = true;
        }
        else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork ||
                 Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            if (internetPopup.activeInHierarchy)
                internetPopup.SetActive(false);

            // After a drop during the search, the countdown resumes and a connectivity-polling
            // thread starts unless one is still running.
            if (isNetworkDisconnected && !isOppFound)
            {
                // A Thread can be started only once, so a later drop starts a new one.
                if (retryThread != null)
                {
                    if (!retryThread.IsAlive)
                    {
                        retryThread = new Thread(RetryRegisterOnInternetDisconnect);
                        retryThread.Start();
                    }
                }
                    
                isTimerStop = false;
                isNetworkDisconnected = false;
            }
        }
    }

    /// <summary>
    /// Aborts either background thread still running when this object is destroyed; exceptions from
    /// Abort are ignored.
    /// </summary>
    private void OnDestroy()
    {
        if (retry != null)
        {
            if (retry.IsAlive)
            {
                try
                {
                    retry.Abort();
                    retry = null;
                }
                catch (Exception)
                {

                }
            }
        }

        StopRetryRegisterThread();
    }

    #endregion

    #region Private Functions

    private void InitializeAssets()
    {
        retryCount = 0;
        // Countdown length in seconds, which UserNotFoundCallBack also uses to size the retry
        // count.
        searchTimer = 45f;
        isOppFound = false;
        isTimerStop = false;
        isNetworkDisconnected = false;

        oppPlayerProfilePictureAnimator = oppPlayerProfilePicture.GetComponent<Animator>();
        retryThread = new Thread(RetryRegisterOnInternetDisconnect);
        retry = new Thread(RetryRegister);
        
        playerEloText.SetActive(false);
        playerFlag.SetActive(false);
        oppEloText.SetActive(false);
        oppPlayerFlag.SetActive(false);

        // As in MenuPanel, a "true" flag is cleared and fresh details are fetched, and the search
        // starts from the callback. Otherwise it starts at once from cached details.
        if (Util.GetPreference(Constants.IS_NEW_GAME_TAPPED).Equals("true"))
        {
            Util.SavePreference(Constants.IS_NEW_GAME_TAPPED, "false");
            ServerCommunication serverCommunication = new ServerCommunication();
            serverCommunication.SetUserDetailsCallBack(UserDetailsCallBack);
            StartCoroutine(serverCommunication.GetUserDetails(Util.GetPreference(Constants.USER_ID)));
        }
        else
            SearchGameRoom();
    }

    private void SearchGameRoom()
    {
        // Kept for SendSearchEvent and for telling the sides apart when the game starts.
        response = Util.GetUserDetails();
        StartCoroutine(DisplayUserDetails(response));

        // Both callbacks are attached before any event is sent on the socket.
        SocketFactory.GetSocket().SetGameStartCallBack(ResponseFromServer);
        SocketFactory.GetSocket().SetErrorCallBack(UserNotFoundCallBack);

        Register userDetails = new Register();
        userDetails.version = Application.version;
        Util.ShowLogs("Register Event Data : " + userDetails.ToJsonString());
        SocketUtils.SendMessage(DalledorSocket.GAME_REGISTER_EVENT, userDetails.ToJsonString());
        
        SendSearchEvent();
    }


    private void SendSearchEvent()
    {
        JSONObject jsonObj = new JSONObject();
        // The search names a time type of "03:02" and the player's usid from the cached response;
        // RetryRegister resends exactly this.
        jsonObj.AddString("timeType", "03:02");
        jsonObj.AddString("usid", response.usid);
        Util.ShowLogs("Search Event Data : " + jsonObj.ToJsonObjectString());
        SocketUtils.SendMessage(DalledorSocket.GAME_SEARCH_EVENT, jsonObj.ToJsonObjectString());
    }

    private IEnumerator DisplayUserDetails(UserDetailResponse userDetails)
    {
        WWW www = new WWW(userDetails.profile_picture_url);
        yield return www;
        string country = userDetails.country.Replace(" ", string.Empty);
        Texture2D texture = www.texture;
        playerProfilePicture.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        playerName.text = userDetails.customer_first_name;
        playerEloText.SetActive(true);
        playerElo.text = userDetails.rating.ToString();
        playerCountry.text = country.Equals("N.A") ? "Earth" : country;
        playerFlag.SetActive(true);
        playerFlag.GetComponent<Image>().sprite = Resources.Load<Sprite>("Country Flags/flag-of-" + (!country.Equals("N.A") ? country : "Earth"));
        www.Dispose();
        www = null;
    }

    private IEnumerator DisplaySecondUserDetails(string userDetails)
    {
        // Set before the download, so the countdown and retry loop stop as soon as the game-start
        // arrives.
        isOppFound = true;
        GameStart gameStart = JsonUtility.FromJson<GameStart>(userDetails);
        oppPlayerProfilePictureAnimator.enabled = false;

        // The game-start carries both sides with b and w prefixes. If the player's usid is the b
        // one, the opponent is the w side; otherwise it is the b side.
        if (response.usid.Equals(gameStart.bUSID))
        {
            WWW www = new WWW(gameStart.wProfPic);
            yield return www;
            string country = gameStart.wCountry.Replace(" ", string.Empty);
            Texture2D texture = www.texture;
            oppPlayerProfilePicture.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
            oppPlayerName.text = gameStart.wFName;
            oppEloText.SetActive(true);
            oppPlayerElo.text = gameStart.wRating.ToString();
            oppPlayerCountry.text = country.Equals("N.A") ? "Earth" : country;
            oppPlayerFlag.SetActive(true);
            oppPlayerFlag.GetComponent<Image>().sprite = Resources.Load<Sprite>("Country Flags/flag-of-" + (!country.Equals("N.A") ? country : "Earth"));
            www.Dispose();
            www = null;
        }
        else
        {
            WWW www = new WWW(gameStart.bProfPic);
            yield return www;
            string country = gameStart.bCountry.Replace(" ", string.Empty);
            Texture2D texture = www.texture;
            oppPlayerProfilePicture.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
            oppPlayerName.text = gameStart.bFName;
            oppEloText.SetActive(true);
            oppPlayerElo.text = gameStart.bRating.ToString();
            oppPlayerCountry.text = country.Equals("N.A")? "Earth" : country;
            oppPlayerFlag.SetActive(true);
            oppPlayerFlag.GetComponent<Image>().sprite = Resources.Load<Sprite>("Country Flags/flag-of-"+(!country.Equals("N.A")?country:"Earth"));
            www.Dispose();
            www = null;
        }

        // Waits one second after the opponent is shown, then loads the game scene alone.
        yield return new WaitForSeconds(1f);
        SceneManager.LoadScene(Constants.GAME_SCENE, LoadSceneMode.Single);
    }

    /// <summary>
    /// Runs on its own thread. It resends the search retryCount times, skipping tries while the
    /// network is down, waits 9 s between tries, and quits once isOppFound is set.
    /// </summary>
    private void RetryRegister()
    {
        for (int i = 0; i < retryCount; i++)
        {
            if (!isOppFound)
            {
                if (!isNetworkDisconnected)
                    SendSearchEvent();
            }
            else
                break;

            Thread.Sleep(9000);
        }
    }

    private void RetryRegisterOnInternetDisconnect()
    {
        bool connected = false;

        // Each second queues a connectivity check through a coroutine. When one succeeds, it
        // closes the socket and restarts the whole search with SearchGameRoom, which ends the
        // loop.
        while (!connected)
        {
            StartCoroutine(Util.IsInternetWorking((isConnected) =>
            {
                if (isConnected)
                {
                    Debug.LogError("Internet Comes Back");
                    connected = isConnected;
                    SocketFactory.CloseSocket();
                    SearchGameRoom();
                }
                else
                    Debug.LogError("Not Connected To Internet yet...");
            }));

            Thread.Sleep(1000);
        }

        StopRetryRegisterThread();
    }

    private void StopRetryRegisterThread()
    {
        if (retryThread != null)
        {
            if (retryThread.IsAlive)
            {
                try
                {
                    retryThread.Abort();
                    retryThread = null;
                }
                catch (Exception)
                {

                }
            }
        }
    }

    #endregion

    #region CallBacks
    
    private void UserDetailsCallBack(UserDetailResponse data)
    {
        Util.SaveUserDetails(data);
        SearchGameRoom();
    }

    private void ResponseFromServer(string gameStart)
    {
        // Backslashes are stripped from the server text before it is saved and parsed as GameStart
        // JSON.
        gameStart = gameStart.Replace("\\","");
        Util.SavePreference(Constants.PREVIOUS_SCENE, SceneManager.GetActiveScene().name);
        Util.SavePreference(Constants.GAME_START_OBJECT, gameStart);
        StartCoroutine(DisplaySecondUserDetails(gameStart));
    }

    private void UserNotFoundCallBack()
    {
        if (retry != null)
        {
            if (!retry.IsAlive)
            {
                // Spreads one retry per 9 s over the time left: e.g. 30.5 s remaining gives 30 / 9
                // = 3 tries. A retry thread already running is left alone.
                retryCount = (int) searchTimer / 9;
                Debug.LogError("Retry Count : " + retryCount);
                retry = new Thread(RetryRegister);
                retry.Start();
            }
        }
    }

    public void CancelSearch()
    {
        SocketFactory.CloseSocket();
        SceneManager.LoadScene(Constants.MENU_SCENE);
    }

    public void DefaultAd()
    {
        FindObjectOfType<FacebookPopup>().FaceBookAdd();
    }

    #endregion
}
