/*
 * Runs a player-profile popup: it fetches a user's details, friend status and game history through
 * ServerCommunication coroutines, then fills the stats texts, friend buttons and a scrolling list
 * of game rows. Each request first registers its handler on the one shared serverCommunication,
 * then starts the coroutine. The load methods reset the popup through SetToDefault before data
 * arrives, and DisplayPlayerData opens it only after the profile picture downloads. Static
 * GlobalData flags block repeat taps while a scene change or profile reload is pending, and the
 * cancel handler tears everything down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UserProfile : MonoBehaviour {

    /// <summary>
    /// Usid of the profile on display; history rows compare it with each game's black and white ids
    /// to find which side the viewed player had.
    /// </summary>
    private string Usid;
    private string sceneName;
    /// <summary>
    /// accepterData is the viewed profile and requesterData the logged-in user from
    /// Util.GetUserDetails; every friend call passes the requester first and the accepter second.
    /// </summary>
    private Content accepterData;
    private MainPanel mainPanel;
    private UserDetailResponse requesterData;
    private ServerCommunication serverCommunication;
    private FriendsRequestsMenu friendMenu;

    /// <summary>
    /// Row views are appended as each opponent picture finishes downloading, so their order follows
    /// download completion rather than history order.
    /// </summary>
    private List<ItemView> views;
    /// <summary>
    /// Zero until the games tab fetches history for the current popup; the cancel handler sets it
    /// back to zero so the next opening fetches again.
    /// </summary>
    private int gameHistoryCount;

    [Header("Player Profile Popup Object")]
    [SerializeField]
    private Animation profilePopupAnimation;

    [Header("User Details Displays")]
    [SerializeField]
    private Text playerName;
    [SerializeField]
    private Image playerProfilePicture;
    [SerializeField]
    private Text playerEloRating;
    [SerializeField]
    private Text playerCountry;
    [SerializeField]
    private Image playerCountryFlag;
    [SerializeField]
    private Text playerCreatedDate;

    [Header("Gameplay Stats")]
    [SerializeField]
    private Text gamesPlayed;
    [SerializeField]
    private Text gamesWon;
    [SerializeField]
    private Text gamesLost;
    [SerializeField]
    private Text gamesPlayedAsBlack;
    [SerializeField]
    private Text gamesWonAsBlack;
    [SerializeField]
    private Text gamesLostAsBlack;
    [SerializeField]
    private Text gamesPlayedAsWhite;
    [SerializeField]
    private Text gamesWonAsWhite;
    [SerializeField]
    private Text gamesLostAsWhite;

    [Header("Friends Buttons")]
    [SerializeField]
    private GameObject addFriendButton;
    [SerializeField]
    private GameObject acceptRequestButton;
    [SerializeField]
    private GameObject cancelRequestButton;
    [SerializeField]
    private GameObject unfriendButton;

    [Header("Friends Popups")]
    [SerializeField]
    private GameObject addFriendPopup;
    [SerializeField]
    private GameObject acceptRequestPopup;
    [SerializeField]
    private GameObject cancelRequestPopup;
    [SerializeField]
    private GameObject unfriendPopup;

    [Header("Switch Tabs")]
    [SerializeField]
    private GameObject playerStatsTab;
    [SerializeField]
    private GameObject playerGamesTab;

    [Header("Game History Component")]
    [SerializeField]
    private RectTransform preFeb;
    [SerializeField]
    private ScrollRect scrollView;
    [SerializeField]
    private RectTransform content;
    [SerializeField]
    private GameObject noGamePlayed;
    [SerializeField]
    private Text gameHeaderFirst;
    [SerializeField]
    private Text gameHeaderSecond;

    public FriendClosePopupDelegate fcpCallback;
    public RequestClosePopupDelegate rcpCallback;

    public delegate void FriendClosePopupDelegate();
    public delegate void RequestClosePopupDelegate();

    public void SetFriendClosePopupCallBack(FriendClosePopupDelegate callback) {
        this.fcpCallback = callback;
    }

    public void SetRequestClosePopupCallBack(RequestClosePopupDelegate callback) {
        this.rcpCallback = callback;
    }

    /// <summary>
    /// Wraps one instantiated history row. The Find paths must match the prefab's child names;
    /// Transform.Find returns null on a miss, and the GetComponent call then throws.
    /// </summary>
    public class ItemView
    {
        public Text userName;
        public Image userImage;
        public Image userFlag;
        public Text userWinStatus;

        public ItemView(Transform rootView)
        {
            this.userName = rootView.Find("Name").GetComponent<Text>();
            this.userFlag = rootView.Find("flag").GetComponent<Image>();
            this.userImage = rootView.Find("Playermask/mask holder/image").GetComponent<Image>();
            this.userWinStatus = rootView.Find("won image/won text").GetComponent<Text>();
        }
    }

    /// <summary>
    /// Backs IsProfileOpen; it is set when DisplayPlayerData opens the popup and cleared by the
    /// cancel handler.
    /// </summary>
    private bool isPopupOpen;
    public bool IsProfileOpen
    {
        get
        {
            return isPopupOpen;
        }
        set
        {
            isPopupOpen = value;
        }
    }

    /// <summary>
    /// Signature of ImageDownloaded, which Awake assigns to callback; ShowUserDetails calls it when
    /// a row's picture is ready.
    /// </summary>
    private delegate void ImageDownloadCallback(Sprite image, History pojoObject, GameObject gameObject);
    ImageDownloadCallback callback;

    /// <summary>
    /// FindObjectOfType returns null when no MainPanel or FriendsRequestsMenu is in the scene;
    /// those fields are read only inside menu-scene and friend-request-scene branches.
    /// </summary>
    void Awake()
    {
        views = new List<ItemView>();
        mainPanel = FindObjectOfType<MainPanel>();
        serverCommunication = new ServerCommunication();
        friendMenu = FindObjectOfType<FriendsRequestsMenu>();
        callback = ImageDownloaded;
        // The cached scene name decides menu handling, click wiring and close behaviour throughout
        // the class.
        sceneName = SceneManager.GetActiveScene().name;
    }

    private void GetFriendStatus(string requesterUsid, string accepterUsid) {
        // The status string arrives in FriendStatusCallBack, which switches on a single code.
        serverCommunication.SetFriendStatusCallBack(FriendStatusCallBack);
        StartCoroutine(serverCommunication.GetFriendStatus(requesterUsid, accepterUsid));
    }

    private void GetPlayerGameHistory() {
        // History for the current Usid goes to PlayerGameHistoryCallBack, which rebuilds the row
        // list.
        serverCommunication.SetGameHistoryCallBack(PlayerGameHistoryCallBack);
        StartCoroutine(serverCommunication.GetGameHistoryData(Usid));
    }

    private IEnumerator ShowUserDetails(History historyObject, GameObject instance) {
        // Shows the opponent's picture: when the viewed player was black the white photo is used,
        // otherwise the black one, including when Usid matches neither side.
        string imageUrl = Usid.Equals(historyObject.black_customer_usid) ? historyObject.wphoto : historyObject.bphoto;
        WWW www = new WWW(imageUrl);
        yield return www;

        Texture2D texture = www.texture;
        // new Vector2() puts the sprite pivot at the bottom-left corner.
        Sprite userProfilePic = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2());

        www.Dispose();
        www = null;

        // The row is added to views only here, so a failed or slow download delays that row's
        // details; a row destroyed meanwhile (the list cleared or reloaded) is skipped.
        if (instance != null)
            callback(userProfilePic, historyObject, instance);
    }

    private ItemView InitializeItemView(GameObject viewGameObject, History pojoObject, Sprite finalImage)
    {
        ItemView view = new ItemView(viewGameObject.transform);
        string country = "N.A";
        // Result is read as "black-white" scores split on '-', for example "1-0" gives results[0]
        // "1" and results[1] "0"; the viewed player's win flag is their own side's index.
        string[] results = pojoObject.result.Split('-');

        view.userImage.sprite = finalImage;
        // The viewed player was black, so the row names the white opponent with their post-game
        // rating and reads the black score; the else branch mirrors this. If Usid matches neither
        // id, name and status keep the prefab's text and the flag falls back to Earth.
        if (Usid.Equals(pojoObject.black_customer_usid))
        {
            view.userName.text = pojoObject.wname + " (" + pojoObject.white_elo_post + ")";
            view.userWinStatus.text = results[0].Equals("1") ? "WON" : "LOST";
            view.userWinStatus.color = results[0].Equals("1") ? Color.green : Color.red;
            country = pojoObject.wcountry.Replace(" ", string.Empty);
        }
        else if (Usid.Equals(pojoObject.white_customer_usid))
        {
            view.userName.text = pojoObject.bname + " (" + pojoObject.black_elo_post + ")";
            view.userWinStatus.text = results[1].Equals("1") ? "WON" : "LOST";
            view.userWinStatus.color = results[1].Equals("1") ? Color.green : Color.red;
            country = pojoObject.bcountry.Replace(" ", string.Empty);
        }
        // Spaces are stripped to form the resource name, so a country "New Zealand" loads "Country
        // Flags/flag-of-NewZealand", while "N.A" loads the Earth flag.
        view.userFlag.sprite = Resources.Load<Sprite>("Country Flags/flag-of-" + (!country.Equals("N.A") ? country : "Earth"));

        // Outside the game scene, tapping the opponent's picture swaps this popup to the
        // opponent's profile; the captured pojoObject gives each row its own opponent id.
        if (!sceneName.Equals(Constants.GAME_SCENE))
        {
            view.userImage.GetComponent<Button>().onClick.AddListener(() =>
            {
                ReloadProfile(Usid.Equals(pojoObject.black_customer_usid) ? pojoObject.white_customer_usid : pojoObject.black_customer_usid);
            });
        }
        return view;
    }

    private IEnumerator DisplayPlayerData(Content content) {
        // Own profile reads "MY GAMES"; for another user the upper-cased first name plus "'s
        // GAMES" is shown. Both header texts get the same value.
        gameHeaderFirst.text = content.usid.Equals(requesterData.usid) ? "MY GAMES" : content.customer_first_name.ToUpper() + "'s GAMES";
        gameHeaderSecond.text = content.usid.Equals(requesterData.usid) ? "MY GAMES" : content.customer_first_name.ToUpper() + "'s GAMES";

        WWW www = new WWW(content.profile_picture_url);
        // The popup fills and opens only after the picture request completes, so a slow download
        // delays the whole profile.
        yield return www;

        string country = content.country.Replace(" ", string.Empty);
        // create_datetime is read as yyyy-MM-ddT…: the part before T splits on '-' into year [0]
        // and month [1]. Month 07 gives MONTHS[6], shown as " Jul yyyy". int.Parse needs a numeric
        // month, and only 1 to 12 fall inside MONTHS.
        string createTime = content.create_datetime.Split('T')[0];
        string month = createTime.Split('-')[1];
        string year = createTime.Split('-')[0];

        Texture2D texture = www.texture;
        playerProfilePicture.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2());
        playerName.text = content.customer_first_name;
        playerCreatedDate.text = " " + Constants.MONTHS[int.Parse(month) - 1] + " " + year;
        playerEloRating.text = content.rating.ToString();
        // A country of "N.A" is shown as Earth, matching the fallback flag.
        playerCountry.text = country.Equals("N.A") ? "Earth" : country;
        playerCountryFlag.sprite = Resources.Load<Sprite>("Country Flags/flag-of-" + (!country.Equals("N.A") ? country : "Earth"));

        // Overall totals sum the black and white counts; for example 4 games as black and 6 as
        // white show 10 played.
        gamesPlayed.text = (content.total_games_as_black + content.total_games_as_white).ToString();
        gamesWon.text = (content.total_games_won_as_black + content.total_games_won_as_white).ToString();
        gamesLost.text = (content.total_games_lost_as_black + content.total_games_lost_as_white).ToString();

        gamesPlayedAsBlack.text = content.total_games_as_black.ToString();
        gamesWonAsBlack.text = content.total_games_won_as_black.ToString();
        gamesLostAsBlack.text = content.total_games_lost_as_black.ToString();

        gamesPlayedAsWhite.text = content.total_games_as_white.ToString();
        gamesWonAsWhite.text = content.total_games_won_as_white.ToString();
        gamesLostAsWhite.text = content.total_games_lost_as_white.ToString();

        // In the menu scene the side menu is closed and the menu and friend buttons are hidden
        // while the profile is open; the cancel handler restores them.
        if (sceneName.Equals(Constants.MENU_SCENE)) {
            if (mainPanel.MenuOpen) {
                mainPanel.CloseMenuPanel();
            }
            mainPanel.menuButton.SetActive(false);
            mainPanel.friendButton.SetActive(false);
            mainPanel.ProfileOpen = true;
        }

        profilePopupAnimation.Play("PopupOpen");
        this.IsProfileOpen = true;

        // Clearing this lets the next opponent-picture tap through once a reload started by such a
        // tap has shown its data.
        GlobalData.Is_Prefeb_Clicked = false;

        www.Dispose();
        www = null;
    }

    /// <summary>
    /// Returns the popup to a blank state: stats tab selected, texts emptied, default picture and
    /// Earth flag, and every friend popup and button hidden. The friend-status handler only
    /// switches one button on, so this hiding is what keeps an earlier profile's button from
    /// staying visible.
    /// </summary>
    private void SetToDefault() {
        PlayerStatusButtonTapped();
        playerProfilePicture.sprite = Resources.Load<Sprite>("Images/070128");
        playerName.text = string.Empty;
        playerCreatedDate.text = string.Empty;
        playerEloRating.text = string.Empty;
        playerCountry.text = string.Empty;
        playerCountryFlag.sprite = Resources.Load<Sprite>("Country Flags/flag-of-Earth");

        gamesPlayed.text = string.Empty;
        gamesWon.text = string.Empty;
        gamesLost.text = string.Empty;

        gamesPlayedAsBlack.text = string.Empty;
        gamesWonAsBlack.text = string.Empty;
        gamesLostAsBlack.text = string.Empty;

        gamesPlayedAsWhite.text = string.Empty;
        gamesWonAsWhite.text = string.Empty;
        gamesLostAsWhite.text = string.Empty;

        if (addFriendPopup.activeInHierarchy) {
            addFriendPopup.SetActive(false);
        }

        if (acceptRequestPopup.activeInHierarchy)
        {
            acceptRequestPopup.SetActive(false);
        }

        if (cancelRequestPopup.activeInHierarchy)
        {
            cancelRequestPopup.SetActive(false);
        }

        if (unfriendPopup.activeInHierarchy)
        {
            unfriendPopup.SetActive(false);
        }

        // Default
        if (addFriendButton.activeInHierarchy)
        {
            addFriendButton.SetActive(false);
        }
        if (acceptRequestButton.activeInHierarchy)
        {
            acceptRequestButton.SetActive(false);
        }
        if (cancelRequestButton.activeInHierarchy)
        {
            cancelRequestButton.SetActive(false);
        }
        if (unfriendButton.activeInHierarchy)
        {
            unfriendButton.SetActive(false);
        }
    }

    /// <summary>
    /// Details arrive in UserDetailResponseCallBack, which converts them and runs the full
    /// LoadProfileData path, reset included.
    /// </summary>
    public void GetUserDetails(string usid) {
        serverCommunication.SetUserDetailsCallBack(UserDetailResponseCallBack);
        StartCoroutine(serverCommunication.GetUserDetails(usid));
    }

    public void LoadProfileData(Content content) {
        SetToDefault();
        this.Usid = content.usid;
        this.accepterData = content;
        this.requesterData = Util.GetUserDetails();
        // Friend status is requested only for another user, so one's own profile shows no friend
        // button.
        if (!requesterData.usid.Equals(accepterData.usid)) {
            GetFriendStatus(requesterData.usid, accepterData.usid);
        }
        StartCoroutine(DisplayPlayerData(content));
    }

    /// <summary>
    /// Called with either a usid or a Content. Fresh details are fetched when the game is over or
    /// no content was passed; otherwise the passed content is shown as is. A GameSettings object
    /// must be in the scene for this check.
    /// </summary>
    public void LoadGameProfileData(string usid, Content content) {
        SetToDefault();
        this.Usid = content != null ? content.usid : usid;
        this.requesterData = Util.GetUserDetails();
        GameSettings gameSettings = FindObjectOfType<GameSettings>();
        if (gameSettings.IsGameOver || content == null) {
            // This handler keeps the Usid set above and skips a second reset, unlike
            // UserDetailResponseCallBack.
            serverCommunication.SetUserDetailsCallBack(UserDetailsResponseCallBack);
            StartCoroutine(serverCommunication.GetUserDetails(content != null ? content.usid : usid));
        } else {
            StartCoroutine(DisplayPlayerData(content));
        }
    }

    /*
     * CallBack Methods
     */
    private void UserDetailResponseCallBack(UserDetailResponse response) {
        // Converts to Content and goes through LoadProfileData, which resets the popup and sets
        // Usid from the response.
        this.LoadProfileData(Util.ConvertUserDetailToContent(response));
    }

    /// <summary>
    /// Maps delete results onto button states: rejected shows Add Friend, a failed delete keeps
    /// Unfriend.
    /// </summary>
    private void UnfriendStatusCallBack(int result) {
        switch (result) {
            case FriendsRequestsMenu.FRIEND_REQUEST_REJECTED:
                FriendRequestStatusCallBack(FriendsRequestsMenu.FRIEND_REQUEST_REJECTED);
                break;
            case FriendsRequestsMenu.FRIEND_REQUEST_REJECT_FAILED:
                FriendRequestStatusCallBack(FriendsRequestsMenu.FRIEND_REQUEST_ACCEPTED);
                break;
        }
    }

    /// <summary>
    /// On declining a request, rejected shows Add Friend and a failed delete keeps the Accept button.
    /// </summary>
    private void AcceptFriendRequestCallBack(int result) {
        switch (result) {
            case FriendsRequestsMenu.FRIEND_REQUEST_REJECTED:
                FriendRequestStatusCallBack(FriendsRequestsMenu.FRIEND_REQUEST_REJECTED);
                break;
            case FriendsRequestsMenu.FRIEND_REQUEST_REJECT_FAILED:
                FriendRequestStatusCallBack(FriendsRequestsMenu.FRIEND_REQUEST_ACCEPT_FAILED);
                break;
        }
    }

    /// <summary>
    /// Shows exactly one friend button by code: pending or reject failed Cancel, accepted Unfriend,
    /// accept failed or ACCREJ Accept, create failed or rejected Add. Other codes change nothing.
    /// </summary>
    private void FriendRequestStatusCallBack(int result) {
        switch (result)
        {
            case FriendsRequestsMenu.FRIEND_REQUEST_PENDING:
            case FriendsRequestsMenu.FRIEND_REQUEST_REJECT_FAILED:
                // Each case hides the other buttons together with their popups and then shows its
                // own, which also closes the confirmation popup that sent the request.
                if (addFriendButton.activeInHierarchy)
                {
                    addFriendPopup.SetActive(false);
                    addFriendButton.SetActive(false);
                }
                if (acceptRequestButton.activeInHierarchy)
                {
                    acceptRequestPopup.SetActive(false);
                    acceptRequestButton.SetActive(false);
                }
                if (unfriendButton.activeInHierarchy)
                {
                    unfriendPopup.SetActive(false);
                    unfriendButton.SetActive(false);
                }

                cancelRequestButton.SetActive(true);
                break;

            case FriendsRequestsMenu.FRIEND_REQUEST_ACCEPTED:
                if (addFriendButton.activeInHierarchy)
                {
                    addFriendPopup.SetActive(false);
                    addFriendButton.SetActive(false);
                }
                if (acceptRequestButton.activeInHierarchy)
                {
                    acceptRequestPopup.SetActive(false);
                    acceptRequestButton.SetActive(false);
                }
                if (cancelRequestButton.activeInHierarchy)
                {
                    cancelRequestPopup.SetActive(false);
                    cancelRequestButton.SetActive(false);
                }
                unfriendButton.SetActive(true);
                break;

            case FriendsRequestsMenu.FRIEND_REQUEST_ACCEPT_FAILED:
            case FriendsRequestsMenu.FRIEND_REQUEST_ACCREJ:
                if (addFriendButton.activeInHierarchy)
                {
                    addFriendPopup.SetActive(false);
                    addFriendButton.SetActive(false);
                }
                if (cancelRequestButton.activeInHierarchy)
                {
                    cancelRequestPopup.SetActive(false);
                    cancelRequestButton.SetActive(false);
                }
                if (unfriendButton.activeInHierarchy)
                {
                    unfriendPopup.SetActive(false);
                    unfriendButton.SetActive(false);
                }

                acceptRequestButton.SetActive(true);
                break;

            case FriendsRequestsMenu.FRIEND_REQUEST_CREATE_FAILED:
            case FriendsRequestsMenu.FRIEND_REQUEST_REJECTED:
                if (cancelRequestButton.activeInHierarchy)
                {
                    cancelRequestPopup.SetActive(false);
                    cancelRequestButton.SetActive(false);
                }
                if (acceptRequestButton.activeInHierarchy)
                {
                    acceptRequestPopup.SetActive(false);
                    acceptRequestButton.SetActive(false);
                }
                if (unfriendButton.activeInHierarchy)
                {
                    unfriendPopup.SetActive(false);
                    unfriendButton.SetActive(false);
                }

                addFriendButton.SetActive(true);
                break;
        }
    }

    public void FriendStatusCallBack(string status)
    {
        // The server sends the code in brackets, so "[1]" becomes 1; int.Parse throws on anything
        // other than a number left after stripping.
        status = status.Replace("[", string.Empty).Replace("]", string.Empty);
        int action = int.Parse(status);
        Util.ShowLogs("FriendStatusCallBack Status Int : " + action);
        // This only switches a button on and relies on SetToDefault having hidden all four first;
        // a code not listed leaves no friend button shown.
        switch (action) {
            case FriendsRequestsMenu.FRIEND_REQUEST_PENDING: // REQUESTER SIDE
                cancelRequestButton.SetActive(true);
                break;
            case FriendsRequestsMenu.FRIEND_REQUEST_ACCEPTED: // FRIENDS
                unfriendButton.SetActive(true);
                break;
            case FriendsRequestsMenu.FRIEND_REQUEST_ACCREJ:
                acceptRequestButton.SetActive(true);
                break;
            case FriendsRequestsMenu.FRIEND_REQUEST_REJECTED: //DELETED
            // NOT_FRIEND is treated like a deleted relation and offers Add Friend.
            case FriendsRequestsMenu.NOT_FRIEND:
                addFriendButton.SetActive(true);
                break;
        }
    }

    private void PlayerGameHistoryCallBack(GameHistory gameHistory) {
        // A finished history load clears both tap guards, so row taps and opponent-picture taps
        // work again.
        GlobalData.Is_GameHistory_Clicked = GlobalData.Is_Prefeb_Clicked = false;
        // Old rows are destroyed before new ones are added; Destroy takes effect at the end of the
        // frame, so they remain children during this call.
        foreach (Transform child in content) {
            Destroy(child.gameObject);
        }
        views.Clear();
        // A null history shows the no-games notice and builds no rows.
        if (gameHistory == null)
        {
            noGamePlayed.SetActive(true);
            return;
        }
        if (noGamePlayed.activeInHierarchy) {
            noGamePlayed.SetActive(false);
        }
        // One row per history entry, with details filled in later as each opponent picture
        // downloads. Row clicks replay the game only outside the game scene, and each lambda
        // captures its own historyObject.
        foreach (History historyObject in gameHistory.adoopemessage)
        {
            GameObject gameObject = Instantiate(preFeb.gameObject);
            gameObject.transform.SetParent(content, false);
            if (!sceneName.Equals(Constants.GAME_SCENE)) {
                gameObject.GetComponent<Button>().onClick.AddListener(() =>
                {
                    ShowGameHistory(Usid, historyObject);
                });
            }
            StartCoroutine(ShowUserDetails(historyObject, gameObject));
        }
    }

    void ImageDownloaded(Sprite image, History historyObject, GameObject gameObject) {
        // Runs when a row's picture is ready; the filled row is kept in views.
        views.Add(InitializeItemView(gameObject, historyObject, image));
    }

    /// <summary>
    /// Neither resets the popup nor changes Usid; ReloadProfile and LoadGameProfileData reset
    /// before calling it. Friend status is fetched only when the profile is not the logged-in
    /// user's.
    /// </summary>
    public void UserDetailsResponseCallBack(UserDetailResponse content) {
        accepterData = Util.ConvertUserDetailToContent(content);
        if (!requesterData.usid.Equals(accepterData.usid)) {
            GetFriendStatus(requesterData.usid, accepterData.usid);
        }
        StartCoroutine(DisplayPlayerData(accepterData));
    }

    /******************************************
     * On Button Actions
     ******************************************/
    public void PlayerStatusButtonTapped() {
        playerStatsTab.SetActive(true);
        playerGamesTab.SetActive(false);
    }

    public void PlayerGamesButtonTapped() {
        playerStatsTab.SetActive(false);
        playerGamesTab.SetActive(true);
        // History is fetched once per popup opening; later switches to this tab reuse the existing
        // rows.
        if (gameHistoryCount==0) {
            GetPlayerGameHistory();
            gameHistoryCount++;
        }
    }

    /******************************************
     * Add Friend In Flow
     ******************************************/
    public void AddFriendButtonTapped() {
        // Each friend button only opens its confirmation popup; the Yes handlers send the request.
        addFriendPopup.SetActive(true);
    }

    /******************************************
     * Accept Request Flow
    ******************************************/
    public void AccepFriendButtonTapped() {
        acceptRequestPopup.SetActive(true);
    }

    /******************************************
     * Cancel Request Flow
    ******************************************/
    public void CancelRequestButtonTapped() {
        cancelRequestPopup.SetActive(true);
    }

    /******************************************
     * Unfriend Flow
    ******************************************/
    public void UnfriendButtonTapped() {
        unfriendPopup.SetActive(true);
    }

    /******************************************
     * Invoke when Tapped on YES Button 
     ******************************************/
    public void AddFriendYesButtonTapped() {
        // Builds a request from the logged-in user to the viewed profile, with pending status.
        FriendRequest friendRequestPojo = new FriendRequest();
        friendRequestPojo.req_usid = requesterData.usid;
        friendRequestPojo.req_name = requesterData.customer_first_name;
        friendRequestPojo.req_photo = requesterData.profile_picture_url;
        friendRequestPojo.req_country = requesterData.country;
        friendRequestPojo.acc_usid = accepterData.usid;
        friendRequestPojo.acc_name = accepterData.customer_first_name;
        friendRequestPojo.acc_photo = accepterData.profile_picture_url;
        friendRequestPojo.acc_country = accepterData.country;
        friendRequestPojo.status = FriendsRequestsMenu.FRIEND_REQUEST_PENDING;
        // A new request is pending, so a success result of FRIEND_REQUEST_PENDING switches to the
        // Cancel button.
        serverCommunication.SetFriendRequestStatusCallBack(FriendRequestStatusCallBack);
        StartCoroutine(serverCommunication.InsertNewFriendRequestEntery(friendRequestPojo));
    }

    /******************************************
     * Invoke when Tapped on NO Button 
      ******************************************/
    public void AddFriendNoButtonTapped() {
        addFriendPopup.SetActive(false);
    }

    /******************************************
     * Invoke when Tapped on YES Button To Accept Request
     ******************************************/
    public void AcceptRequestYesButtonTapped()
    {
        // Accept results go straight to FriendRequestStatusCallBack, so an accepted result shows
        // Unfriend and an accept failure keeps Accept.
        serverCommunication.SetAcceptFriendRequestCallBack(FriendRequestStatusCallBack);
        StartCoroutine(serverCommunication.AcceptFriendRequestStatusUpdate(requesterData.usid, accepterData.usid));
    }

    /******************************************
     * Invoke when Tapped on NO Button to Decline Request
     ******************************************/
    public void AcceptRequestNoButtonTapped()
    {
        // Declining deletes the request; AcceptFriendRequestCallBack maps a failed delete back to
        // the Accept button.
        serverCommunication.SetRejectFriendRequestCallBack(AcceptFriendRequestCallBack);
        StartCoroutine(serverCommunication.DeleteFriendRequest(requesterData.usid, accepterData.usid));
    }

    /******************************************
     * Invoke when Tapped on YES Button to Cancel Request
     ******************************************/
    public void CancelRequestYesButtonTapped()
    {
        // Cancel results go straight to the status handler: rejected shows Add Friend, and a
        // failed delete keeps Cancel.
        serverCommunication.SetRejectFriendRequestCallBack(FriendRequestStatusCallBack);
        StartCoroutine(serverCommunication.DeleteFriendRequest(requesterData.usid, accepterData.usid));
    }

    /******************************************
     * Invoke when Tapped on NO Button
     ******************************************/
    public void CancelRequestNoButtonTapped()
    {
        cancelRequestPopup.SetActive(false);
    }

    /******************************************
     * Invoke when Tapped on YES Button to Unfriend
     ******************************************/
    public void UnfrinedYesButtonTapped()
    {
        // Unfriending deletes the same relation; UnfriendStatusCallBack keeps Unfriend when the
        // delete fails.
        serverCommunication.SetRejectFriendRequestCallBack(UnfriendStatusCallBack);
        StartCoroutine(serverCommunication.DeleteFriendRequest(requesterData.usid, accepterData.usid));
    }

    /******************************************
     * Invoke when Tapped on NO Button 
     ******************************************/
    public void UnfriendNoButtonTapped()
    {
        unfriendPopup.SetActive(false);
    }

    /******************************************
     * Invoke when Tapped on Game View
     ******************************************/
    private void ShowGameHistory(string usid, History historyObject) {
        // The static guard stops a double tap from loading the scene twice; the next
        // PlayerGameHistoryCallBack clears it. The previous scene, the game as JSON and the
        // viewer's usid are saved before the game scene loads.
        if (!GlobalData.Is_GameHistory_Clicked) {
            GlobalData.Is_GameHistory_Clicked = true;
            Util.SavePreference(Constants.PREVIOUS_SCENE, SceneManager.GetActiveScene().name);
            Util.SavePreference(Constants.GAME_HISTORY_OBJECT, historyObject.ToJsonString());
            Util.SavePreference(Constants.GAME_HISTORY_VIEWER, usid);
            SceneManager.LoadScene(Constants.GAME_SCENE);
        }
    }

    /******************************************
     * Invoke when Tapped on Opponent's Profile Image
     ******************************************/
    private void ReloadProfile(string usid) {
        // Guarded until DisplayPlayerData or the history handler clears the flag. It resets the
        // popup, switches Usid to the opponent and requests history and details together, each
        // result going to its own handler. gameHistoryCount is left unchanged, so the games tab
        // does not fetch history again by itself.
        if (!GlobalData.Is_Prefeb_Clicked) {
            GlobalData.Is_Prefeb_Clicked = true;
            SetToDefault();
            this.Usid = usid;
            requesterData = Util.GetUserDetails();
            GetPlayerGameHistory();
            serverCommunication.SetUserDetailsCallBack(UserDetailsResponseCallBack);
            StartCoroutine(serverCommunication.GetUserDetails(usid));
        }
    }

    /******************************************
     * OnClick Cancel Profile Popup 
     ******************************************/
    public void PopUpCanelButtonTapped() {
        // Destroys the rows, marks the popup closed and restores what the scene hid: the menu
        // buttons in the menu scene, and in the friend-request scene the close callback for
        // whichever list is open, which must have been set. gameHistoryCount returns to zero so
        // the next opening fetches history again.
        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }
        IsProfileOpen = false;
        if (sceneName.Equals(Constants.MENU_SCENE))
        {
            mainPanel.ProfileOpen = false;
            mainPanel.menuButton.SetActive(true);
            mainPanel.friendButton.SetActive(true);
        }

        if (sceneName.Equals(Constants.FRIEND_REQUEST_SCENE)) {
            if (friendMenu.FriendOpen) {
                fcpCallback();
            }
            else if (friendMenu.RequestOpen) {
                rcpCallback();
            }
        }

        gameHistoryCount = 0;
        noGamePlayed.SetActive(false);
        profilePopupAnimation.Play("PopupClose");
        SetToDefault();
        if (sceneName.Equals(Constants.GAME_SCENE))
        {
            GameSettings gameSettings = FindObjectOfType<GameSettings>();
            // In the game scene the top menu button comes back when the game is over or this is
            // not a search scene.
            if (gameSettings.IsGameOver || !gameSettings.IsSearchScene)
            {
                gameSettings.topMenuButton.SetActive(true);
            }


        }
    }
}
