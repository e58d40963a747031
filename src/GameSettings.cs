/*
 * Runs one checkers match screen in one of two modes, chosen in Awake from the stored previous
 * scene: a live game against an opponent over the socket, or a replay of a stored game record. In
 * live mode, Awake registers socket callbacks, loads both player profiles in a coroutine and
 * starts a background keep-alive thread. Once the profiles are shown, Update runs the per-turn
 * clocks and the auto-abort, minimized, disconnect and user-left countdowns each frame, and any of
 * them can call GameOver. The public RecordMove and SwitchTurn fill the position lists and move
 * texts that the abort and back-button rules inspect. GameOver settles ratings, posts results and
 * trades game-over events with the server, then shows its popup through a thread that waits one
 * second.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameSettings : MonoBehaviour
{
    // Indicates moves
    [Header("Moves Display")]
    [SerializeField] GameObject indexObject;
    /// <summary>
    /// Prefab that RecordMove clones for every recorded move; the clone's Text is kept in MoveTexts
    /// so the latest move can be highlighted.
    /// </summary>
    [SerializeField] GameObject textObject;
    /// <summary>
    /// Parent of the cloned move labels, so they stack in the order RecordMove creates them.
    /// </summary>
    [SerializeField] Transform movesTransform;

    [Header("Option Button")]
    [SerializeField] GameObject optionButton;

    [Header("Player Profile Popup Object")]
    [SerializeField] GameObject profilePopup;
    /// <summary>
    /// Shown from Awake until DisplayUserDetails or DisplayGameHistoryUserDetails has loaded both
    /// profile pictures.
    /// </summary>
    [SerializeField] GameObject connectingPopup;

    [Header("Top Player Profile")]
    [SerializeField] Text topPlayerName;              // Top Moves Name Text
    [SerializeField] Image topPlayerPicture;          // Top Player Image
    [SerializeField] GameObject topPlayerFlag;          // Top Player Country Flag
    [SerializeField] GameObject topPieceImage;          // Top Player Piece Image
    /// <summary>
    /// Holds every status line on the top side: auto-abort and minimized countdowns, reconnect
    /// messages, and WON or LOST in replay mode.
    /// </summary>
    [SerializeField] GameObject topAutoResign;          // Top Player Status Text
    /// <summary>
    /// Its text doubles as the timeout signal: HandleMainTimer ends the game when the active side's
    /// label reads 0:00.
    /// </summary>
    [SerializeField] Text topTimer;                   // Top Timer Text

    [Header("Bottom Player Profile")]
    [SerializeField] Text bottomPlayerName;           // Bottom Moves Name Text  
    [SerializeField] Image bottomPlayerPicture;       // Bottom Player Image
    [SerializeField] GameObject bottomPlayerFlag;       // Bottom Player Country Flag
    [SerializeField] GameObject bottomPieceImage;       // Bottom Player Piece Image
    /// <summary>
    /// Bottom-side counterpart of topAutoResign, used for the local player's own countdowns and
    /// results.
    /// </summary>
    [SerializeField] GameObject bottomAutoResign;       // Bottom Player Status Text
    [SerializeField] Text bottomTimer;                // Bottom Timer Text

    [Header("Game Over Popup")]
    [SerializeField] Text winColor;                           // Shows win color
    [SerializeField] Text winText;                            // Shows win reason
    [SerializeField] Text latestRating;                       // Shows latest rating of game
    /// <summary>
    /// Colour shows the sign of the change: green when positive, red otherwise, so a change of zero
    /// is red.
    /// </summary>
    [SerializeField] Text reducedRating;                      // Shows reduced rating (by how much rating was decreased)
    /// <summary>
    /// Shown at game over and in replay mode, and hidden again while the profile popup is open.
    /// </summary>
    [SerializeField] public GameObject topMenuButton;                  // Top Menu Button for profile etc
    /// <summary>
    /// Not activated directly; GameOver hands it to displayPopupGameObject, and the popup thread
    /// turns it on.
    /// </summary>
    [SerializeField] public GameObject gameOverPopUp;                  // Reference of Game-Over Popup

    [Header("Disconnect Error Popup")]
    [SerializeField] Text disconectWinner;                    // Shows disconnect winner
    [SerializeField] Text disconnectErrorMessage;             // Shows disconnect error message
    /// <summary>
    /// Shown the same way as gameOverPopUp, from UpdateCommonTimer when the disconnect grace period
    /// runs out.
    /// </summary>
    [SerializeField] public GameObject disconnectErrorPopup;           // Reference of Disconnect Error Popup

    /// <summary>
    /// Found in Awake. It supplies the move callback registered on the socket and the SelectedArea
    /// that is hidden whenever input should stop.
    /// </summary>
    private CheckersBoard checkersBoard;              // Instance of CheckersBoard Class

    /// <summary>
    /// Set by GameBackGroundHandler when the player who minimized has over a minute on the clock.
    /// It drives AppMinimizedHandler and lets this side declare the opponent's timeout or abort.
    /// </summary>
    private bool isAppMinimized;                      // Holds whether the app is minimized or not
    /// <summary>
    /// Starts true in live mode, so HandleOtherTimers runs only AutoAbortHandler during the
    /// opening. AutoAbortHandler clears it once the opening conditions stop holding.
    /// </summary>
    private bool isAutoAbortRunning;                  // Hold whether the auto-abort timer is running or not
    /// <summary>
    /// SwitchTurn toggles this together with isWhiteTimerPaused; after the first switch, one is
    /// true and the other false.
    /// </summary>
    private bool isBlackTimerPaused;                  // Holds whether the black timer is paused or not
    /// <summary>
    /// Becomes true only at the end of DisplayUserDetails, so no clock or countdown runs while
    /// profile pictures are loading.
    /// </summary>
    private bool isGameStarted;                       // Holds whether the game started or not
    /// <summary>
    /// Guards the one-time clamp of leftTimer in UserLeftHandler; ReconnectCallBack resets it when
    /// the other player returns.
    /// </summary>
    private bool isLeftTimerSet;                      // Holds whether the user left timer is set or not
    private bool isNetworkDisconnect;                 // Holds whether the user network is disconnected or socket closed
    /// <summary>
    /// Raised after the reconnect request is sent. On the next frame StopOtherTimers stops that
    /// thread and lowers the flag.
    /// </summary>
    private bool isReconnectEventSent;                // Holds whether the reconnect event is sent or not
    /// <summary>
    /// Set by UserLeftCallBack and cleared when the other player reconnects. It drives
    /// UserLeftHandler and the 'Reconnecting' wording in AutoAbortHandler.
    /// </summary>
    private bool isUserLeft;                          // Holds whether the user left the game
    private bool isWhiteTimerPaused;                  // Holds whether the white timer is paused or not

    /// <summary>
    /// Seconds left for the side to move during the opening. It starts at 20 and goes back to 20 on
    /// the first recorded move, and the countdown text appears only once it is at or below 15.
    /// </summary>
    private float watchTimer;                         // Timer for move watching
    /// <summary>
    /// Grace seconds after the opponent minimizes; reset to 59 each time a background event is
    /// accepted.
    /// </summary>
    private float appMinimizeTimer;                   // Timer used while app gets minimized
    /// <summary>
    /// Grace seconds after a player leaves: 59 by default, or the local player's remaining clock if
    /// that is under a minute.
    /// </summary>
    private float leftTimer;                          // Timer for user left game
    /// <summary>
    /// Grace seconds after this device loses its socket: clamped like leftTimer, and reset to 59 by
    /// a successful reconnect.
    /// </summary>
    private float socketReconnectTimer;               // Timer to display the reconnecting time

    /// <summary>
    /// Row number printed before each black move. RecordMove raises it after each white move, so
    /// rows read 1. black white, 2. black white.
    /// </summary>
    private int moveNumber;                           // Holds the move number

    /// <summary>
    /// Maps board column 0 to 7 onto a file letter for move notation; RecordMove indexes it with
    /// start.x and x.
    /// </summary>
    private string[] horizontalPositions = { "a", "b", "c", "d", "e", "f", "g", "h" };        // Board horizontal positions
    /// <summary>
    /// Id from the user-left event; UpdateCommonTimer uses it to place the countdown and pick the
    /// winner.
    /// </summary>
    private string leftUserId;                        // Usid of left user
    /// <summary>
    /// Holds "black" or "white" as set by DisplayUserDetails; ShowUserDetail passes it to
    /// GetContentObject.
    /// </summary>
    private string topPlayer;                         // Player color for top
    private string bottomPlayer;                      // Player color for bottom
    private string topPlayerUsid;
    private string bottomPlayerUsid;
    /// <summary>
    /// Indexed by the WinMethod enum value, so its order must match the enum; for example TimeUp is
    /// 1 and picks "Time Out".
    /// </summary>
    private string[] winMethod = { "No More Moves", "Time Out", "Resignation", "Abort", "Disconnected", "Auto Resignation" }; // Different win methods
    /// <summary>
    /// Local time of the first recorded move in yyyy-MM-dd HH:mm:ss form; it stays null if the game
    /// ends before any move.
    /// </summary>
    private string gameStartTime;
    /// <summary>
    /// Id received with the latest background event; AppMinimizedHandler and the abort path in
    /// GameOver compare it with both player ids.
    /// </summary>
    private string minimizeUsid;                      // Usid of the user who minimized the app

    /// <summary>
    /// Null until the server's game-over event arrives. GameOver uses it to decide whether this
    /// side starts the game-over exchange or answers it.
    /// </summary>
    private GameOverEvent gameOverEvent;              // Instance of GameOverEvent
    /// <summary>
    /// Stored game record parsed in Awake for replay mode; DisplayGameHistoryUserDetails, GameOver
    /// and ShowUserDetail read it.
    /// </summary>
    private History gameHistory;                      // Instance of History class

    /// <summary>
    /// Created in Awake, and again by ReconnectCallBack once StopThread has cleared it. A Thread
    /// object can be started only once, so each disconnect needs a fresh one.
    /// </summary>
    private Thread sendReconnectThread;               // Thread used to send the reconnect data to server
    /// <summary>
    /// Runs SendDummyMessageToServer until IsGameOver; StopDummyThread ends it at game over or when
    /// a disconnect runs out.
    /// </summary>
    private Thread sendDummyDataThread;               // Thread used to send some dummy data
    /// <summary>
    /// Created once in Awake; StartDisplayThread starts it when it is not running, and ClosePopups
    /// stops it and clears it.
    /// </summary>
    private Thread displayPopupThread;                // Thread used to display the popup
    /// <summary>
    /// Popup that the display thread activates after its one-second wait; GameOver and the
    /// disconnect path set it just before StartDisplayThread.
    /// </summary>
    private GameObject displayPopupGameObject;        // Gameobject to enable after popup timing met

    /// <summary>
    /// Static, so the value is shared by all instances and outlives this object; live mode resets
    /// it in Awake. While true, HandleOtherTimers runs the disconnect countdown and the keep-alive
    /// thread skips its sends.
    /// </summary>
    public static bool IsSockectDisconnect { get; set; }      // Holds whether the socket is connected or not
    /// <summary>
    /// Count of recorded moves and index of the newest entry in MoveTexts once RecordMove has added
    /// it; used to move the highlight.
    /// </summary>
    public int MoveIndex { get; set; }                // Holds the number of moves played
    /// <summary>
    /// Seconds left on black's clock: 180 at the start, plus 2 each time black hands over the turn.
    /// </summary>
    public float BlackTime { get; set; }              // Holds Black time
    public float WhiteTime { get; set; }              // Holds White Time
    public int RemoveIndex { get; set; }              // Index to hold the piece to be removed
    public bool IsGameOver { get; set; }              // Holds whether the game is over or not
    /// <summary>
    /// Set by the disconnect countdown and cleared by ReconnectCallBack; only this class can change
    /// it.
    /// </summary>
    public bool IsGamePaused { get; private set; }          // Holds whether the game is paused or not
    /// <summary>
    /// True when the previous scene was the searching scene, meaning a live game; false means this
    /// screen replays a stored game.
    /// </summary>
    public bool IsSearchScene { get; set; }           // Holds whether the scene is that of the searching or not
    public int NumberOfCapturedPieces { get; set; }   // Holds number of captured pieces;
    public string Usid { get; set; }                  // Unique id of the user playing
    /// <summary>
    /// Defaults to Black, the enum's first member, so black's clock runs first unless
    /// DisplayUserDetails or SwitchTurn changes it.
    /// </summary>
    public Turn PlayerTurn { get; set; }              // Turn of the player, whether white's or black's
    public GameStart GameStart { get; set; }          // Instance of GameStart calss
    /// <summary>
    /// Raised together with MoveIndex by RecordMove.
    /// </summary>
    public int VisibleMove { get; set; }              // Visible move of the player

    // Lists
    public List<int> NoOfTakenPieces { get; set; }          // List to hold Taken pieces
    /// <summary>
    /// GameOver reads this to build the comma-separated move string sent to the server; this class
    /// does not add to it.
    /// </summary>
    public List<string> MovesList { get; set; }             // List to hold the moves played.
    /// <summary>
    /// One Text per recorded move, in order, so the previous move's highlight can be cleared by
    /// index.
    /// </summary>
    public List<Text> MoveTexts { get; set; }               // List to display moves text in the scroll view moves
    public List<GameObject> RemovedPieces { get; set; }     // List to hold removed pieces
    /// <summary>
    /// Gets one entry per recorded move. Its count tells AutoAbortHandler and
    /// BackButtonPressedEvent whether zero, one or more moves have been made.
    /// </summary>
    public List<Vector2> InitialPositions { get; set; }     // List to hold Piece Initial Position
    public List<Vector2> FinalPositions { get; set; }       // List to hold Piece Final Position
    public List<Vector2> RemovedPiecePositions { get; set; } // List position of the removed pieces

    /// <summary>
    /// Sets the shared state before any Update runs and picks the mode. Live games load the
    /// game-start data and profiles and start networking; replays load the stored record and
    /// disable input. ClearLists runs last in both modes.
    /// </summary>
    private void Awake()
    {
        // Initial shared variable setting
        isBlackTimerPaused = false;
        IsGameOver = false;
        IsGamePaused = false;
        // The previous scene decides everything else, because Update, OnApplicationFocus and
        // GameOver all branch on IsSearchScene.
        IsSearchScene = Util.GetPreference(Constants.PREVIOUS_SCENE).Equals(Constants.SEARCHING_SCENE);
        isWhiteTimerPaused = false;
        moveNumber = 1;
        MoveIndex = 0;
        NumberOfCapturedPieces = 0;
        // Starts at -1, outside any list index.
        RemoveIndex = -1;
        VisibleMove = 0;

        // Initial Lists
        FinalPositions = new List<Vector2>();
        InitialPositions = new List<Vector2>();
        MovesList = new List<string>();
        MoveTexts = new List<Text>();
        NoOfTakenPieces = new List<int>();
        RemovedPieces = new List<GameObject>();
        RemovedPiecePositions = new List<Vector2>();

        // Must be found before InitializeCallBacks, which registers checkersBoard.MoveDice on the
        // socket.
        checkersBoard = FindObjectOfType<CheckersBoard>();

        // Stays up until one of the profile coroutines hides it.
        ShowConnectingPopup(true);

        // Built in both modes, because GameOver shows its popup through this thread in either
        // mode.
        displayPopupThread = new Thread(DisplayPopups);

        if (IsSearchScene)
        {
            isAppMinimized = false;
            isAutoAbortRunning = true;
            isLeftTimerSet = false;
            isReconnectEventSent = false;
            IsSockectDisconnect = false;
            isNetworkDisconnect = false;
            isUserLeft = false;
            // Grace timers start at 59 so the countdown text, which is the whole seconds modulo
            // 60, begins at 0:59. Each clock starts at 180 seconds, shown as 3:00.
            appMinimizeTimer = 59f;
            BlackTime = 180f;
            leftTimer = 59f;
            socketReconnectTimer = 59f;
            WhiteTime = 180f;
            watchTimer = 20f;
            minimizeUsid = string.Empty;
            gameOverEvent = null;

            Usid = Util.GetPreference(Constants.USER_ID);
            // Player ids, names, ratings, pictures and room id for this match all come from this
            // stored JSON.
            GameStart = JsonUtility.FromJson<GameStart>(Util.GetPreference(Constants.GAME_START_OBJECT));

            InitializeCallBacks();
            // isGameStarted is set only when this coroutine finishes, so Update does nothing until
            // both pictures have loaded.
            StartCoroutine(DisplayUserDetails());

            // Initialize threads
            sendReconnectThread = new Thread(SendReconnectMessage);
            // The reconnect thread is only created here; SocketDisconnectHandler starts it after
            // the socket drops.
            sendDummyDataThread = new Thread(SendDummyMessageToServer);
            StartDummyThread();
        }
        else
        {
            // In replay mode the viewer's id decides which stored player goes on the bottom.
            Usid = Util.GetPreference(Constants.GAME_HISTORY_VIEWER);
            GlobalData.Is_GameHistory_Clicked = false;
            // Replays take no input: the board selection and the options button are hidden, and
            // the menu button is shown.
            checkersBoard.SelectedArea.SetActive(false);
            optionButton.SetActive(false);
            topMenuButton.SetActive(true);

            gameHistory = JsonUtility.FromJson<History>(Util.GetPreference(Constants.GAME_HISTORY_OBJECT));
            StartCoroutine(DisplayGameHistoryUserDetails());
        }

        ClearLists();
    }

    private void Update()
    {
        // Only live games tick, and only after the profiles are loaded and before game over. The
        // clock is handled first, then the countdowns, then stopping a reconnect thread that has
        // already sent its request.
        if (IsSearchScene && isGameStarted && !IsGameOver)
        {
            HandleMainTimer();
            HandleOtherTimers();
            StopOtherTimers();
        }
    }

    // For app going on background and back to foreground event.
    private void OnApplicationFocus(bool hasFocus)
    {
        // Reports focus loss as a background event and focus gain as a foreground event, each
        // carrying this player's id. Nothing is sent in replays or after game over.
        if (IsSearchScene && !IsGameOver)
            SocketUtils.SendMessage((!hasFocus) ? DalledorSocket.GAME_BACKGROUND_SEND_EVENT : DalledorSocket.GAME_FOREGROUND_SEND_EVENT, Usid);
    }

    // Send Reconnect order to the server in separate thread.
    void SendReconnectMessage()
    {
        // Makes 10 attempts 6 seconds apart, about a minute in all. Each attempt starts an
        // internet check, and only a successful check closes the socket, registers the callbacks
        // again and sends the reconnect request.
        for (int i = 0; i < 10; i++)
        {
            StartCoroutine(Util.IsInternetWorking((isConnected) =>
            {
                if (isConnected)
                {
                    Debug.Log("Connected To Internet...");
                    SocketFactory.CloseSocket();
                    Thread.Sleep(1000);
                    // Registers the callbacks again on the socket that SocketFactory.GetSocket now
                    // returns, since the old one was just closed.
                    InitializeCallBacks();

                    // Sending Reconnect
                    JSONObject jso = new JSONObject();
                    // The request carries the room id and this player's id; ReconnectCallBack
                    // handles the reply.
                    jso.AddString("rid", GameStart.rid);
                    jso.AddString("usid", Usid);
                    SocketUtils.SendMessage(DalledorSocket.GAME_RECONNECT_SEND_EVENT, jso.ToJsonObjectString());
                    Debug.Log("Sending Reconnect Message : " + jso.ToJsonObjectString());
                    // Lets StopOtherTimers stop this thread on the next frame, so no further
                    // attempts run.
                    isReconnectEventSent = true;
                }
                else
                {
                    Debug.Log("Not Connected To Internet Yet...");
                }
            }));
            Thread.Sleep(6000);
        }
    }

    // Stop send reconnect message thread
    private void StopThread()
    {
        // Acts only while the reconnect thread is running. Any exception from Abort is swallowed,
        // and the field is cleared so ReconnectCallBack can create a new thread for a later drop.
        if (sendReconnectThread != null && sendReconnectThread.IsAlive)
        {
            try
            {
                sendReconnectThread.Abort();
            }
            catch (Exception)
            {
            }
            finally
            {
                sendReconnectThread = null;
            }
        }
    }
    
    // Start dummy data sending threadd
    void StartDummyThread()
    {
        // Starts the keep-alive thread only if it exists and is not already running.
        if (sendDummyDataThread != null && !sendDummyDataThread.IsAlive)
            sendDummyDataThread.Start();
    }

    // Send Dummy Message to server
    void SendDummyMessageToServer()
    {
        // Keep-alive loop that sends a placeholder event every 8 seconds while the socket is
        // marked connected. IsGameOver is read only between sleeps, so the loop can run up to 8
        // more seconds after game over unless StopDummyThread aborts it first.
        while (!IsGameOver)
        {
            if (!IsSockectDisconnect)
            {
                Debug.Log("Sending Dummy Message to Server...");
                SocketUtils.SendMessage(DalledorSocket.GAME_DUMMY_EVENT, "nothing");
            }
            else
                Debug.Log("Failed to Send Dummy Message to Server B'Coz socket Not Connected...");
            
            Thread.Sleep(8000);
        }
    }

    // Stop dummy data thread;
    void StopDummyThread()
    {
        // Same stop pattern as StopThread, applied to the keep-alive thread.
        if (sendDummyDataThread != null && sendDummyDataThread.IsAlive)
        {
            try
            {
                Debug.Log("Closing the dummy data thread. Game over Status : " + IsGameOver);
                sendDummyDataThread.Abort();
            }
            catch (Exception)
            {
            }
            finally
            {
                sendDummyDataThread = null;
            }
        }
    }

    // Display thread start
    void StartDisplayThread()
    {
        // Starts the popup thread only if it exists and is not already running.
        if (displayPopupThread != null && !displayPopupThread.IsAlive)
            displayPopupThread.Start();
    }

    // Display popups
    void DisplayPopups()
    {
        // Shows the popup one second after the thread starts. displayPopupGameObject is read after
        // the wait, so the last popup assigned before then is the one shown.
        Thread.Sleep(1000);
        if (displayPopupGameObject != null)
            displayPopupGameObject.SetActive(true);
    }

    // Stop display thread
    void StopDisplayThread()
    {
        // Same stop pattern as StopThread, applied to the popup thread.
        if (displayPopupThread != null && displayPopupThread.IsAlive)
        {
            try
            {
                displayPopupThread.Abort();
            }
            catch (Exception)
            {
            }
            finally
            {
                displayPopupThread = null;
            }
        }
    }

    // Initialise the lists;
    void ClearLists()
    {
        // Empties the move position lists and removed-piece records; MovesList and MoveTexts are
        // left as they are.
        InitialPositions.Clear();
        FinalPositions.Clear();
        RemovedPiecePositions.Clear();
        RemovedPieces.Clear();
    }

    // Initialise all socket callbacks
    private void InitializeCallBacks()
    {
        // Binds every server event this screen handles: opponent moves go straight to the board,
        // and the others go to the handlers in this class. It is called from Awake and again on
        // each reconnect attempt.
        DalledorSocket socket = SocketFactory.GetSocket();
        socket.SetPlayerMoveCallBack(checkersBoard.MoveDice);
        socket.SetGameBackGroundCallBack(GameBackGroundHandler);
        socket.SetGameForeGroundCallBack(GameForeGroundHandler);
        socket.SetUserLeftCallBack(UserLeftCallBack);
        socket.SetReconnectCallback(ReconnectCallBack);
        socket.SetGameOverCallBack(GameOverHandler);
    }

    // Display user detail of both user
    IEnumerator DisplayUserDetails()
    {
        // user is black player
        if (Usid.Equals(GameStart.bUSID))
        {
            // The local player is black: black goes on the bottom, and since PlayerTurn starts as
            // Black, the bottom marker shows the side to move.
            PlayerTurn = Turn.Black;
            bottomPieceImage.SetActive(true);
            topPieceImage.SetActive(false);
            
            // Each picture download is awaited before its sprite is built, so the bottom profile
            // fills in before the top one.
            WWW www = new WWW(GameStart.bProfPic);
            yield return www;

            bottomPlayer = "black";
            bottomTimer.color = Color.black;
            Texture2D texture = www.texture;
            // The sprite covers the whole downloaded texture, with its pivot at the bottom-left
            // corner.
            bottomPlayerPicture.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
            bottomPlayerName.text = GameStart.bFName + " (" + GameStart.bRating.ToString() + ")";
            
            bottomPieceImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/ingame_black_checker");
            bottomPlayerFlag.SetActive(true);
            // Flags load by country name with spaces removed, e.g. "New Zealand" loads "Country
            // Flags/flag-of-NewZealand"; "N.A" falls back to the Earth flag.
            bottomPlayerFlag.GetComponent<Image>().sprite = Resources.Load<Sprite>("Country Flags/flag-of-" + ((!GameStart.bCountry.Equals("N.A")) ? GameStart.bCountry.Replace(" ", string.Empty) : "Earth"));

            www.Dispose();
            www = null;

            www = new WWW(GameStart.wProfPic);
            yield return www;

            topPlayer = "white";
            topTimer.color = Color.white;
            texture = www.texture;
            topPlayerPicture.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
            topPlayerName.text = GameStart.wFName + " (" + GameStart.wRating.ToString() + ")";

            topPieceImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/ingame_white_checker");
            topPlayerFlag.SetActive(true);
            topPlayerFlag.GetComponent<Image>().sprite = Resources.Load<Sprite>("Country Flags/flag-of-" + (!GameStart.wCountry.Equals("N.A") ? GameStart.wCountry.Replace(" ", string.Empty) : "Earth"));

            www.Dispose();
            www = null;
        }
        else if (Usid.Equals(GameStart.wUSID))
        {
            // The local player is white: white goes on the bottom, and the top marker is shown
            // because PlayerTurn is still its default, Black.
            bottomPieceImage.SetActive(false);
            topPieceImage.SetActive(true);

            WWW www = new WWW(GameStart.wProfPic);
            yield return www;

            bottomPlayer = "white";
            bottomTimer.color = Color.white;
            Texture2D texture = www.texture;
            bottomPlayerPicture.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
            bottomPlayerName.text = GameStart.wFName + " (" + GameStart.wRating.ToString() + ")";

            bottomPieceImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/ingame_white_checker");
            bottomPlayerFlag.SetActive(true);
            bottomPlayerFlag.GetComponent<Image>().sprite = Resources.Load<Sprite>("Country Flags/flag-of-" + (!GameStart.wCountry.Equals("N.A") ? GameStart.wCountry.Replace(" ", string.Empty) : "Earth"));

            www.Dispose();
            www = null;

            www = new WWW(GameStart.bProfPic);
            yield return www;

            topPlayer = "black";
            topTimer.color = Color.black;
            texture = www.texture;
            topPlayerPicture.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
            topPlayerName.text = GameStart.bFName + " (" + GameStart.bRating.ToString() + ")";

            topPieceImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/ingame_black_checker");
            topPlayerFlag.SetActive(true);
            topPlayerFlag.GetComponent<Image>().sprite = Resources.Load<Sprite>("Country Flags/flag-of-" + (!GameStart.bCountry.Equals("N.A") ? GameStart.bCountry.Replace(" ", string.Empty) : "Earth"));

            www.Dispose();
            www = null;
        }

        // Reached after both downloads, or at once if Usid matches neither player, in which case
        // nothing is loaded and the game still starts.
        ShowConnectingPopup(false); // Hide the connection popup

        isGameStarted = true;       // Game Start Notifier
    }

    // Display game history user details
    IEnumerator DisplayGameHistoryUserDetails()
    {
        // The viewer's side goes on the bottom: black if the viewer id equals the stored black id,
        // otherwise white.
        bool isBlack = Usid.Equals(gameHistory.black_customer_usid);
        // result holds black's score and white's score joined by '-', e.g. "1-0" means black won,
        // matching what GameOver writes. Only a 1 counts as a win.
        bool blackWinResult = int.Parse(gameHistory.result.Split('-')[0]) == 1;
        bool whiteWinResult = int.Parse(gameHistory.result.Split('-')[1]) == 1;
        // Spaces are stripped once here for both flag lookups; "N.A" still maps to the Earth flag
        // below.
        string blackCountry = gameHistory.bcountry.Replace(" ", string.Empty);
        string whiteCountry = gameHistory.wcountry.Replace(" ", string.Empty);

        WWW www = new WWW(isBlack ? gameHistory.bphoto : gameHistory.wphoto);
        yield return www;

        Texture2D texture = www.texture;
        bottomPlayerPicture.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        // Names show the post-game ratings stored in the record.
        bottomPlayerName.text = isBlack ? gameHistory.bname + " (" + gameHistory.black_elo_post.ToString() + ")" : gameHistory.wname + " (" + gameHistory.white_elo_post.ToString() + ")";
        bottomPieceImage.SetActive(true);
        bottomPieceImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/" + (isBlack ? "ingame_black_checker" : "ingame_white_checker"));
        bottomPlayerFlag.SetActive(true);
        bottomPlayerFlag.GetComponent<Image>().sprite = Resources.Load<Sprite>("Country Flags/flag-of-" + (isBlack ? (!blackCountry.Equals("N.A") ? blackCountry : "Earth") : (!whiteCountry.Equals("N.A") ? whiteCountry : "Earth")));
        bottomAutoResign.SetActive(true);
        // The status text is reused to show WON or LOST for each side.
        bottomAutoResign.GetComponent<Text>().text = isBlack ? blackWinResult ? "WON" : "LOST" : whiteWinResult ? "WON" : "LOST";

        www.Dispose();
        www = null;

        www = new WWW(isBlack ? gameHistory.wphoto : gameHistory.bphoto);
        yield return www;

        texture = www.texture;
        topPlayerPicture.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        topPlayerName.text = isBlack ? gameHistory.wname + " (" + gameHistory.white_elo_post.ToString() + ")" : gameHistory.bname + " (" + gameHistory.black_elo_post.ToString() + ")";
        topPieceImage.SetActive(true);
        topPieceImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/" + (isBlack ? "ingame_white_checker" : "ingame_black_checker"));
        topPlayerFlag.SetActive(true);
        topPlayerFlag.GetComponent<Image>().sprite = Resources.Load<Sprite>("Country Flags/flag-of-" + (isBlack ? (!whiteCountry.Equals("N.A") ? whiteCountry : "Earth") : (!blackCountry.Equals("N.A") ? blackCountry : "Earth")));
        topAutoResign.SetActive(true);
        topAutoResign.GetComponent<Text>().text = isBlack ? whiteWinResult ? "WON" : "LOST" : blackWinResult ? "WON" : "LOST";

        www.Dispose();
        www = null;

        // Replays never set isGameStarted, so Update runs no timers in this mode.
        ShowConnectingPopup(false);
    }

    // Form Content Object 
    Content GetContentObject(string type)
    {
        // Copies one player's profile and statistics from GameStart into a Content for the profile
        // popup. type must be "white" or "black"; any other value returns a Content with only the
        // three placeholder fields set.
        Content content = new Content();
        // These fields have no source in GameStart and get fixed placeholder values.
        content.global_rating = 0;
        content.last_seen = "0";
        content.last_modified_datetime = "0";

        if (type.Equals("white"))
        {
            content.usid = GameStart.wUSID;
            content.customer_first_name = GameStart.wFName;
            content.country = GameStart.wCountry;
            content.profile_picture_url = GameStart.wProfPic;
            content.gender = GameStart.wGender;
            content.rating = GameStart.wRating;
            content.total_games_won_as_black = GameStart.wTotWAsBlack;
            content.total_games_lost_as_black = GameStart.wTotLAsBlack;
            content.total_games_won_as_white = GameStart.wTotWAsWhite;
            content.total_games_lost_as_white = GameStart.wTotLAsWhite;
            content.total_games_as_black = GameStart.wTotAsBlack;
            content.total_games_as_white = GameStart.wTotAsWhite;
            content.create_datetime = GameStart.wCreate;
        }
        else if (type.Equals("black"))
        {
            content.usid = GameStart.bUSID;
            content.customer_first_name = GameStart.bFName;
            content.country = GameStart.bCountry;
            content.profile_picture_url = GameStart.bProfPic;
            content.gender = GameStart.bGender;
            content.rating = GameStart.bRating;
            content.total_games_won_as_black = GameStart.bTotWAsBlack;
            content.total_games_lost_as_black = GameStart.bTotLAsBlack;
            content.total_games_won_as_white = GameStart.bTotWAsWhite;
            content.total_games_lost_as_white = GameStart.bTotLAsWhite;
            content.total_games_as_black = GameStart.bTotAsBlack;
            content.total_games_as_white = GameStart.bTotAsWhite;
            content.create_datetime = GameStart.bCreate;
        }
        return content;
    }

    // Handles main timers
    private void HandleMainTimer()
    {
        // Only the clock of the side to move ticks, and SwitchTurn pauses the other one.
        if (PlayerTurn == Turn.Black)
        {
            if (!isBlackTimerPaused)
                UpdateBlackTimer();
        }
        else
        {
            if (!isWhiteTimerPaused)
                UpdateWhiteTimer();
        }

        // A timeout is read from the displayed label, so it fires once the whole seconds reach 0;
        // e.g. BlackTime 0.7 shows 0:00. The local player's own timeout ends the game here, but
        // the opponent's timeout does so only if that opponent has left or minimized.
        if (PlayerTurn == Turn.Black)
        {
            if ((Usid.Equals(GameStart.bUSID) ? bottomTimer : topTimer).text == "0:00")
            {
                if (Usid.Equals(GameStart.bUSID))
                    GameOver(Turn.White, WinMethod.TimeUp);
                else if (isUserLeft || isAppMinimized)
                    GameOver(Turn.White, WinMethod.TimeUp);
            }
        }
        else
        {
            if ((Usid.Equals(GameStart.wUSID) ? bottomTimer : topTimer).text == "0:00")
            {
                if (Usid.Equals(GameStart.wUSID))
                    GameOver(Turn.Black, WinMethod.TimeUp);
                else if (isUserLeft || isAppMinimized)
                    GameOver(Turn.Black, WinMethod.TimeUp);
            }
        }
    }

    // Handles various game timers
    private void HandleOtherTimers()
    {

        // During the opening only the auto-abort countdown runs. After it, the minimized countdown
        // runs only while the socket is up, and the disconnect and user-left countdowns run
        // whenever their flags are set.
        if (isAutoAbortRunning)
            AutoAbortHandler();
        else
        {
            if (!IsSockectDisconnect && isAppMinimized)
                AppMinimizedHandler();

            if (IsSockectDisconnect)
                SocketDisconnectHandler();

            if (isUserLeft)
                UserLeftHandler();
        }

    }

    // Stop started timers for socket disconnect and user left timer
    private void StopOtherTimers()
    {

        // Runs each frame, so the reconnect thread is stopped on the first frame after it reports
        // a sent request.
        if (isReconnectEventSent)
        {
            StopThread();
            isReconnectEventSent = false;
        }
    }

    // Updates black timer
    private void UpdateBlackTimer()
    {
        // Shows m:ss from the whole seconds left, e.g. 125.4 gives 2:05, then takes off this
        // frame's time. The inner pause check matters for SwitchTurn, which calls this right after
        // pausing so the label shows the new total without losing time.
        int minutes = (int)BlackTime / 60;
        int seconds = (int)BlackTime % 60;
        if (Usid.Equals(GameStart.bUSID))
            bottomTimer.text = minutes + ":" + ((seconds >= 10) ? seconds.ToString() : "0" + seconds);
        else
            topTimer.text = minutes + ":" + ((seconds >= 10) ? seconds.ToString() : "0" + seconds);

        if (!isBlackTimerPaused)
            BlackTime -= Time.deltaTime;
    }

    // Updates white timer
    private void UpdateWhiteTimer()
    {
        // Same display and countdown as UpdateBlackTimer, for white's clock and labels.
        int minutes = (int)WhiteTime / 60;
        int seconds = (int)WhiteTime % 60;
        if (Usid.Equals(GameStart.wUSID))
            bottomTimer.text = minutes + ":" + ((seconds >= 10) ? seconds.ToString() : "0" + seconds);
        else
            topTimer.text = minutes + ":" + ((seconds >= 10) ? seconds.ToString() : "0" + seconds);

        if (!isWhiteTimerPaused)
            WhiteTime -= Time.deltaTime;
    }

    // Manages auto-abort timer
    void AutoAbortHandler()
    {
        // Opening phase one: no move recorded and black to move. watchSeconds is the whole seconds
        // left, so 14.6 shows 0:14, and the text shows from 15 down to 1.
        if (InitialPositions.Count == 0 && PlayerTurn == Turn.Black)
        {
            isAutoAbortRunning = true;
            int watchSeconds = (int)watchTimer % 60;
            if (watchTimer <= 15 && watchSeconds > 0)
            {
                // The local player's countdown goes at the bottom. The opponent's goes on top,
                // worded 'Reconnecting' when that opponent has left.
                if (Usid.Equals(GameStart.bUSID))
                {
                    bottomAutoResign.SetActive(true);
                    if (!IsSockectDisconnect)
                        bottomAutoResign.GetComponent<Text>().text = "Auto-abort in 0:" + ((watchSeconds >= 10) ? watchSeconds.ToString() : "0" + watchSeconds);
                    else
                        bottomAutoResign.GetComponent<Text>().text = "Reconnecting, auto-abort in 0:" + ((watchSeconds >= 10) ? watchSeconds.ToString() : "0" + watchSeconds);
                }
                else
                {
                    topAutoResign.SetActive(true);
                    if (isUserLeft)
                        topAutoResign.GetComponent<Text>().text = "Reconnecting, auto-abort in 0:" + ((watchSeconds >= 10) ? watchSeconds.ToString() : "0" + watchSeconds);
                    else
                        topAutoResign.GetComponent<Text>().text = "Auto-abort in 0:" + ((watchSeconds >= 10) ? watchSeconds.ToString() : "0" + watchSeconds);
                }
            }
            // Fires once less than one second is left. The local player aborts their own game
            // here. The opponent's abort is declared only if that opponent is minimized or gone,
            // or the socket is down. For an abort, the Turn passed to GameOver names the side that
            // aborted.
            if (watchSeconds == 0)
            {
                if (Usid.Equals(GameStart.bUSID))
                {
                    bottomAutoResign.SetActive(false);
                    GameOver(Turn.Black, WinMethod.Abort);
                }
                else
                {
                    topAutoResign.SetActive(false);
                    if (isAppMinimized || isUserLeft || IsSockectDisconnect)
                        GameOver(Turn.Black, WinMethod.Abort);
                }

            }
            watchTimer -= Time.deltaTime;
        }
        else if (InitialPositions.Count == 1 && PlayerTurn == Turn.White)
        {
            // Opening phase two: only black's first move is recorded and white is to move.
            // RecordMove reset watchTimer to 20 on that first move, so white gets the same
            // countdown.
            isAutoAbortRunning = true;
            int watchSeconds = (int)watchTimer % 60;
            if (watchTimer <= 15 && watchSeconds > 0)
            {
                if (Usid.Equals(GameStart.wUSID))
                {
                    // Clears the label left over from black's countdown on the other side.
                    topAutoResign.SetActive(false);
                    bottomAutoResign.SetActive(true);
                    if (!IsSockectDisconnect)
                        bottomAutoResign.GetComponent<Text>().text = "Auto-abort in 0:" + ((watchSeconds >= 10) ? watchSeconds.ToString() : "0" + watchSeconds);
                    else
                        bottomAutoResign.GetComponent<Text>().text = "Reconnecting, auto-abort in 0:" + ((watchSeconds >= 10) ? watchSeconds.ToString() : "0" + watchSeconds);
                }
                else
                {
                    bottomAutoResign.SetActive(false);
                    topAutoResign.SetActive(true);
                    if (isUserLeft)
                        topAutoResign.GetComponent<Text>().text = "Reconnecting, auto-abort in 0:" + ((watchSeconds >= 10) ? watchSeconds.ToString() : "0" + watchSeconds);
                    else
                        topAutoResign.GetComponent<Text>().text = "Auto-abort in 0:" + ((watchSeconds >= 10) ? watchSeconds.ToString() : "0" + watchSeconds);
                }
            }

            if (watchSeconds == 0)
            {
                if (Usid.Equals(GameStart.wUSID))
                {
                    bottomAutoResign.SetActive(false);
                    GameOver(Turn.White, WinMethod.Abort);
                }
                else
                {
                    topAutoResign.SetActive(false);
                    if (isAppMinimized || isUserLeft || IsSockectDisconnect)
                        GameOver(Turn.White, WinMethod.Abort);
                }
            }
            watchTimer -= Time.deltaTime;
        }
        else if (isAutoAbortRunning)
        {
            // Once this branch runs, HandleOtherTimers no longer calls AutoAbortHandler, since
            // nothing else sets the flag back to true.
            isAutoAbortRunning = false;
            bottomAutoResign.SetActive(false);
            topAutoResign.SetActive(false);
        }
    }

    // Manages app minimized timer
    void AppMinimizedHandler()
    {
        // Counts down for the opponent who minimized. If black minimized, the white player sees
        // the top countdown and declares white the winner by auto-resign at 0. Any other
        // minimizeUsid is treated as white minimizing. The timer still runs down on the device of
        // the player who minimized, but nothing is shown there.
        if (minimizeUsid.Equals(GameStart.bUSID))
        {
            var time = (int)appMinimizeTimer % 60;
            if (time > 0 && Usid.Equals(GameStart.wUSID))
            {
                topAutoResign.SetActive(true);
                topAutoResign.GetComponent<Text>().text = "Minimized, auto-resign in 0:" + ((time >= 10) ? time.ToString() : "0" + time);
            }
            if (time == 0 && Usid.Equals(GameStart.wUSID))
            {
                topAutoResign.SetActive(false);
                GameOver(Turn.White, WinMethod.AutoResign);
            }
            appMinimizeTimer -= Time.deltaTime;
        }
        else
        {
            var time = (int)appMinimizeTimer % 60;
            if (time > 0 && Usid.Equals(GameStart.bUSID))
            {
                topAutoResign.SetActive(true);
                topAutoResign.GetComponent<Text>().text = "Minimized, auto-resign in 0:" + ((time >= 10) ? time.ToString() : "0" + time);
            }
            if (time == 0 && Usid.Equals(GameStart.bUSID))
            {
                topAutoResign.SetActive(false);
                GameOver(Turn.Black, WinMethod.AutoResign);
            }
            appMinimizeTimer -= Time.deltaTime;
        }
    }

    // Manages socket disconnect timer
    private void SocketDisconnectHandler()
    {
        // First frame after the drop: if the local player has under a minute left, the grace
        // period shrinks to that time, e.g. 42.8 seconds gives a countdown from 0:42. The
        // reconnect thread is then started.
        if (sendReconnectThread != null && !sendReconnectThread.IsAlive)
        {
            if (Usid.Equals(GameStart.bUSID))
            {
                if ((int)BlackTime < 60)
                    socketReconnectTimer = BlackTime;
            }
            else
            {
                if ((int)WhiteTime < 60)
                    socketReconnectTimer = WhiteTime;
            }

            sendReconnectThread.Start();
        }
        // The countdown is about the local player, since this device lost its socket.
        var time = (int)socketReconnectTimer % 60;
        UpdateCommonTimer(time, Usid, "disconnect");
        socketReconnectTimer -= Time.deltaTime;
    }

    // Manages user left timer
    private void UserLeftHandler()
    {
        // Clamps the grace period once per departure, using the local player's clock rather than
        // the leaver's.
        if (!isLeftTimerSet)
        {
            isLeftTimerSet = true;
            if (Usid.Equals(GameStart.bUSID))
            {
                if ((int)BlackTime < 60)
                    leftTimer = BlackTime;
            }
            else
            {
                if ((int)WhiteTime < 60)
                    leftTimer = WhiteTime;
            }
        }
        var time = (int)leftTimer % 60;
        // The countdown is placed and resolved against the player who left.
        UpdateCommonTimer(time, leftUserId, "userLeft");
        leftTimer -= Time.deltaTime;
    }

    // Update Common timer in case of socket dis-connection and user left timings
    private void UpdateCommonTimer(int seconds, string usid, string timerFor)
    {
        // usid is the player the countdown is about: the local player for a disconnect, the leaver
        // for a user-left event. It shows at the bottom if that is the local player, otherwise on
        // top.
        if (seconds > 0)
        {
            if (timerFor.Equals("disconnect"))
                IsGamePaused = true;
            
            if (usid.Equals(GameStart.bUSID))
            {
                // inLastMin holds when that player's clock shows under a minute but not below
                // zero. The label then reads 'Reconnecting...' without a countdown; with, say, 75
                // seconds on the clock it shows the auto-resign countdown instead.
                bool inLastMin = (int)BlackTime < 60 && !((int)BlackTime < 0);
                if (Usid.Equals(usid))
                {
                    bottomAutoResign.SetActive(true);
                    bottomAutoResign.GetComponent<Text>().text = "Reconnecting" + (!inLastMin ? ", auto-resign in 0:" + ((seconds >= 10) ? seconds.ToString() : "0" + seconds) : "...");
                }
                else
                {
                    topAutoResign.SetActive(true);
                    topAutoResign.GetComponent<Text>().text = "Reconnecting" + (!inLastMin ? ", auto-resign in 0:" + ((seconds >= 10) ? seconds.ToString() : "0" + seconds) : "...");
                }
            }
            else
            {
                bool inLastMin = (int)WhiteTime < 60 && !((int)WhiteTime < 0);
                if (Usid.Equals(usid))
                {
                    bottomAutoResign.SetActive(true);
                    bottomAutoResign.GetComponent<Text>().text = "Reconnecting" + (!inLastMin ? ", auto-resign in 0:" + ((seconds >= 10) ? seconds.ToString() : "0" + seconds) : "...");
                }
                else
                {
                    topAutoResign.SetActive(true);
                    topAutoResign.GetComponent<Text>().text = "Reconnecting" + (!inLastMin ? ", auto-resign in 0:" + ((seconds >= 10) ? seconds.ToString() : "0" + seconds) : "...");
                }
            }
        }
        // A leaver who does not return loses by resignation, and the other colour wins.
        if (seconds == 0 && timerFor.Equals("userLeft"))
            GameOver(usid.Equals(GameStart.bUSID) ? Turn.White : Turn.Black, WinMethod.Resignation);
        // A disconnect that runs out ends the game on this device without calling GameOver, so no
        // ratings, records or game-over events are sent from this path.
        if (seconds == 0 && timerFor.Equals("disconnect"))
        {
            IsGameOver = true;
            optionButton.SetActive(false);
            checkersBoard.SelectedArea.SetActive(false);
            // usid here is the local player, so a black player who lost the connection sees "White
            // Wins" and their own name as disconnected.
            bool isWhiteWinner = usid.Equals(GameStart.bUSID);
            disconectWinner.text = (isWhiteWinner ? "White" : "Black") + " Wins";
            disconnectErrorMessage.text = (isWhiteWinner ? GameStart.bFName : GameStart.wFName) + " Got Disconnected!";
            StopThread();
            StopDummyThread();

            // Display disconnect error popup
            displayPopupGameObject = disconnectErrorPopup;
            // The disconnect popup appears after the display thread's one-second wait.
            StartDisplayThread();
        }
    }

    // Show the connecting popup
    public void ShowConnectingPopup(bool status)
    {
        // Both profile coroutines hide this popup when they finish.
        connectingPopup.SetActive(status);
    }

    // Switches the turn
    public void SwitchTurn()
    {
        // Hands the clock to the other side: pauses the mover, adds a 2-second increment,
        // refreshes the mover's label, flips PlayerTurn and moves the marker. For example, black
        // at 95.3 seconds becomes 97.3, shown as 1:37.
        if (PlayerTurn == Turn.Black)
        {
            isBlackTimerPaused = true;
            isWhiteTimerPaused = false;
            BlackTime += 2f;
            UpdateBlackTimer();
            PlayerTurn = Turn.White;
            // isOpponentTurn is true when the local player just moved, so the marker moves to the
            // top side.
            bool isOpponentTurn = Usid.Equals(GameStart.bUSID);
            bottomPieceImage.SetActive(!isOpponentTurn);
            topPieceImage.SetActive(isOpponentTurn);
        }
        else if (PlayerTurn == Turn.White)
        {
            isBlackTimerPaused = false;
            isWhiteTimerPaused = true;
            WhiteTime += 2f;
            UpdateWhiteTimer();
            PlayerTurn = Turn.Black;
            bool isOpponentTurn = Usid.Equals(GameStart.wUSID);
            bottomPieceImage.SetActive(!isOpponentTurn);
            topPieceImage.SetActive(isOpponentTurn);
        }
    }

    // Records Moves made by players
    public void RecordMove(Vector2 start, int x, int y)
    {
        // Appends one half-move. A black move opens a numbered row and a white move finishes it,
        // based on PlayerTurn at the time of the call. Notation is the file letter plus the
        // 1-based rank of the start and end squares, e.g. start (2,5) to (3,4) gives "c6d5".
        GameObject moveTextObject = null;
        Text move = null;
        if (PlayerTurn == Turn.Black)
        {
            GameObject indexTextObject = Instantiate(indexObject, movesTransform);
            Text index = indexTextObject.GetComponent<Text>();
            index.text = "  " + moveNumber + ".  ";
            moveTextObject = Instantiate(textObject, movesTransform);
            move = moveTextObject.GetComponent<Text>();

            move.text += horizontalPositions[(int)start.x] + ((int)start.y + 1) + horizontalPositions[x] + (y + 1);

            InitialPositions.Add(start);
            FinalPositions.Add(new Vector2(x, y));
        }
        else if (PlayerTurn == Turn.White)
        {
            moveTextObject = Instantiate(textObject, movesTransform);
            move = moveTextObject.GetComponent<Text>();

            // moveNumber rises after white's move, so the next black move opens the next row.
            moveNumber += 1;
            move.text += horizontalPositions[(int)start.x] + ((int)start.y + 1) + horizontalPositions[x] + (y + 1);

            InitialPositions.Add(start);
            FinalPositions.Add(new Vector2(x, y));
        }
        MoveTexts.Add(move);
        // The first move restarts the 20-second opening countdown and stamps the game start time
        // sent later in GameOver.
        if (MoveIndex == 0)
        {
            watchTimer = 20f;
            gameStartTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
        // Only the newest move text is yellow; the previous one goes back to white.
        // MoveTexts[MoveIndex] is the text just added as long as MoveIndex matched the list's
        // count before this call.
        if (MoveIndex > 0)
            MoveTexts[MoveIndex - 1].color = Color.white;
        MoveTexts[MoveIndex].color = Color.yellow;
        MoveIndex++;
        VisibleMove++;
        Debug.LogError("After Play Record Move, Visible Move : " + VisibleMove + "\nMoveIndex : " + MoveIndex);
    }
    
    // Triggered when game over, called both in case of event and normal. Called at winner side and loser side
    public void GameOver(Turn winner, WinMethod method)
    {
        // Live games: marks the game over, stops the network threads and disables input. The path
        // taken depends on the method and on whether the server's game-over event has already
        // arrived, meaning gameOverEvent is set.
        if (IsSearchScene)
        {
            IsGameOver = true;
            StopThread();
            StopDummyThread();

            optionButton.SetActive(false);
            checkersBoard.SelectedArea.SetActive(false);
            // Abort changes no ratings. The side that ends the game first sends the game-over
            // event with zero ratings; a side that has already received one replies with the final
            // event.
            if (method == WinMethod.Abort)
            {
                winColor.text = "Game Aborted";
                winText.text = (winner == Turn.Black ? GameStart.bFName : GameStart.wFName) + (" aborted the game");

                if(gameOverEvent == null)
                {
                    // Sending Abort Info
                    JSONObject jso = new JSONObject();
                    jso.AddString("turn", winner.ToString());
                    jso.AddString("method", method.ToString());

                    // After a minimize, the id sent is the player other than minimizeUsid in both
                    // winner branches. It stays empty if minimizeUsid matches neither player;
                    // without a minimize, it is this player's id.
                    string usid = string.Empty;
                    if (isAppMinimized)
                    {
                        if (winner == Turn.Black)
                        {
                            if (minimizeUsid.Equals(GameStart.wUSID))
                                usid = GameStart.bUSID;
                            else if (minimizeUsid.Equals(GameStart.bUSID))
                                usid = GameStart.wUSID;
                        }
                        else
                        {
                            if (minimizeUsid.Equals(GameStart.wUSID))
                                usid = GameStart.bUSID;
                            else if (minimizeUsid.Equals(GameStart.bUSID))
                                usid = GameStart.wUSID;
                        }
                    }
                    else
                        usid = Usid;

                    jso.AddString("usid", usid);
                    jso.AddDouble("rating", 0);
                    jso.AddDouble("calcRating", 0);
                    SocketUtils.SendMessage(DalledorSocket.GAME_OVER_SEND_EVENT, jso.ToJsonObjectString());
                }
                else
                {
                    // Sending Gover after receiving goverinit
                    JSONObject jso = new JSONObject();
                    jso.AddString("usid", Usid);
                    jso.AddString("rid", GameStart.rid);
                    SocketUtils.SendMessage(DalledorSocket.GAME_OVER_FINAL_EVENT, jso.ToJsonObjectString());
                }
            }
            else
            {
                // Other methods, first side: computes both new ratings, writes them back into
                // GameStart, updates both profiles and inserts the game record through
                // ServerCommunication, then sends the game-over event with the opponent's new
                // rating and change.
                if(gameOverEvent == null)
                {
                    double blackReducedRating = 0;
                    double whiteReducedRating = 0;
                    ServerCommunication sc = new ServerCommunication();

                    // Creating GameOverData object for the server.
                    GameOverData gameOver = new GameOverData();

                    winColor.text = winner.ToString() + " Wins";
                    gameOver.white_customer_usid = GameStart.wUSID;
                    gameOver.black_customer_usid = GameStart.bUSID;
                    gameOver.black_elo_pre = GameStart.bRating;
                    gameOver.white_elo_pre = GameStart.wRating;
                    // Moves are joined with commas and the trailing comma is cut, e.g. ["c3d4",
                    // "f6e5"] gives "c3d4,f6e5".
                    foreach (string move in MovesList)
                    {
                        gameOver.moves += move + ",";
                    }
                    gameOver.moves = gameOver.moves.Substring(0, gameOver.moves.Length - 1);
                    gameOver.wphoto = GameStart.wProfPic;
                    gameOver.bphoto = GameStart.bProfPic;
                    gameOver.wcountry = GameStart.wCountry;
                    gameOver.bcountry = GameStart.bCountry;
                    gameOver.wname = GameStart.wFName;
                    gameOver.bname = GameStart.bFName;
                    gameOver.game_start_timestamp = gameStartTime;
                    gameOver.game_end_timestamp = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    gameOver.win_method = method.ToString();
                    // Black win
                    if (winner == Turn.Black)
                    {
                        // result lists black's score first, which is the order
                        // DisplayGameHistoryUserDetails reads it in.
                        gameOver.result = "1-0";

                        // The returned value is used as a change and added to each pre-game
                        // rating, not used as the new rating itself.
                        blackReducedRating = Util.CalculateEloRating(winner.ToString(), true, GameStart.bRating, GameStart.wRating);
                        whiteReducedRating = Util.CalculateEloRating(Turn.White.ToString(), false, GameStart.bRating, GameStart.wRating);

                        gameOver.black_elo_post = GameStart.bRating + blackReducedRating;
                        // With the new ratings written back into GameStart, GetContentObject shows
                        // them in the profile popup afterwards.
                        GameStart.bRating = gameOver.black_elo_post;
                        gameOver.white_elo_post = GameStart.wRating + whiteReducedRating;
                        GameStart.wRating = gameOver.white_elo_post;
                        // NoMoreMoves shows only "<name> wins"; other methods add " by " and the
                        // winMethod text, e.g. TimeUp gives "<name> wins by Time Out".
                        winText.text = GameStart.bFName + " wins" + (method == WinMethod.NoMoreMoves ? string.Empty : " by " + winMethod[(int)method]);

                        // Update user details data
                        JSONObject jsoBlack = new JSONObject();
                        jsoBlack.AddString("usid", GameStart.bUSID);
                        // The counters sent are the pre-game values plus one: the winner's wins
                        // and the loser's losses, and each player's games as their colour.
                        jsoBlack.AddInt("total_games_won_as_black", GameStart.bTotWAsBlack + 1);
                        jsoBlack.AddInt("total_games_as_black", GameStart.bTotAsBlack + 1);
                        jsoBlack.AddDouble("rating", gameOver.black_elo_post);
                        JSONObject jsoWhite = new JSONObject();
                        jsoWhite.AddString("usid", GameStart.wUSID);
                        jsoWhite.AddInt("total_games_lost_as_white", GameStart.wTotLAsWhite + 1);
                        jsoWhite.AddInt("total_games_as_white", GameStart.wTotAsWhite + 1);
                        jsoWhite.AddDouble("rating", gameOver.white_elo_post);
                        
                        // Both profile updates and, below, the game record are sent as coroutines
                        // run by this object.
                        StartCoroutine(sc.UpdateUserDetails(jsoBlack.ToJsonObjectString(), SceneManager.GetActiveScene().name));
                        StartCoroutine(sc.UpdateUserDetails(jsoWhite.ToJsonObjectString(), SceneManager.GetActiveScene().name));
                    }
                    // White win
                    else
                    {
                        gameOver.result = "0-1";

                        blackReducedRating = Util.CalculateEloRating(Turn.Black.ToString(), false, GameStart.bRating, GameStart.wRating);
                        whiteReducedRating = Util.CalculateEloRating(winner.ToString(), true, GameStart.bRating, GameStart.wRating);

                        gameOver.black_elo_post = GameStart.bRating + blackReducedRating;
                        GameStart.bRating = gameOver.black_elo_post;
                        gameOver.white_elo_post = GameStart.wRating + whiteReducedRating;
                        GameStart.wRating = gameOver.white_elo_post;
                        winText.text = GameStart.wFName + " wins" + (method == WinMethod.NoMoreMoves ? string.Empty : " by " + winMethod[(int)method]);

                        // Update user details
                        JSONObject jsoWhite = new JSONObject();
                        jsoWhite.AddString("usid", GameStart.wUSID);
                        jsoWhite.AddInt("total_games_won_as_white", GameStart.wTotWAsWhite + 1);
                        jsoWhite.AddInt("total_games_as_white", GameStart.wTotAsWhite + 1);
                        jsoWhite.AddDouble("rating", gameOver.white_elo_post);
                        JSONObject jsoBlack = new JSONObject();
                        jsoBlack.AddString("usid", GameStart.bUSID);
                        jsoBlack.AddInt("total_games_lost_as_black", GameStart.bTotLAsBlack + 1);
                        jsoBlack.AddInt("total_games_as_black", GameStart.bTotAsBlack + 1);
                        jsoBlack.AddDouble("rating", gameOver.black_elo_post);
                        
                        StartCoroutine(sc.UpdateUserDetails(jsoWhite.ToJsonObjectString(), SceneManager.GetActiveScene().name));
                        StartCoroutine(sc.UpdateUserDetails(jsoBlack.ToJsonObjectString(), SceneManager.GetActiveScene().name));
                    }
                    StartCoroutine(sc.InsertGameOverData(gameOver));


                    // Each side shows its own new rating and change and sends the opponent's. The
                    // answering side's branch below then shows gameOverEvent.rating and calcRating
                    // without recomputing.
                    if (Usid.Equals(GameStart.bUSID))
                    {
                        latestRating.text = gameOver.black_elo_post.ToString();
                        // A change of zero shows in red with no plus sign.
                        reducedRating.color = blackReducedRating > 0 ? Color.green : Color.red;
                        reducedRating.text = " (" + (blackReducedRating > 0 ? "+" : string.Empty) + blackReducedRating + ")";

                        // Sending game over init
                        JSONObject jso = new JSONObject();
                        jso.AddString("turn", winner.ToString());
                        jso.AddString("method", method.ToString());
                        jso.AddString("usid", Usid);
                        jso.AddDouble("rating", gameOver.white_elo_post);
                        jso.AddDouble("calcRating", whiteReducedRating);
                        SocketUtils.SendMessage(DalledorSocket.GAME_OVER_SEND_EVENT, jso.ToJsonObjectString());
                    }
                    else if (Usid.Equals(GameStart.wUSID))
                    {
                        latestRating.text = gameOver.white_elo_post.ToString();
                        reducedRating.color = whiteReducedRating > 0 ? Color.green : Color.red;
                        reducedRating.text = " (" + (whiteReducedRating > 0 ? "+" : string.Empty) + whiteReducedRating + ")";

                        // Sending game over init
                        JSONObject jso = new JSONObject();
                        jso.AddString("turn", winner.ToString());
                        jso.AddString("method", method.ToString());
                        jso.AddString("usid", Usid);
                        jso.AddDouble("rating", gameOver.black_elo_post);
                        jso.AddDouble("calcRating", blackReducedRating);
                        SocketUtils.SendMessage(DalledorSocket.GAME_OVER_SEND_EVENT, jso.ToJsonObjectString());
                    }

                    sc = null;
                }
                else
                {
                    // Set the GameOver Popup text
                    winColor.text = winner.ToString() + " Wins";
                    // Answering side: the text comes from the local names, and the ratings come
                    // from the event the opponent sent.
                    winText.text = (winner == Turn.Black ? GameStart.bFName : GameStart.wFName) + " wins" + (method == WinMethod.NoMoreMoves ? string.Empty : " by " + winMethod[(int)method]);
                    latestRating.text = gameOverEvent.rating.ToString();
                    reducedRating.color = gameOverEvent.calcRating > 0 ? Color.green : Color.red;
                    reducedRating.text = " (" + (gameOverEvent.calcRating > 0 ? "+" : string.Empty) + gameOverEvent.calcRating + ")";

                    // Send gover after receiving gover init to notify the server that its done
                    JSONObject jso = new JSONObject();
                    // The final event is sent twice: first with the user id only, then with the
                    // user id and room id.
                    jso.AddString("usid", Usid);
                    SocketUtils.SendMessage(DalledorSocket.GAME_OVER_FINAL_EVENT, jso.ToJsonObjectString());
                    
                    JSONObject socketMsg = new JSONObject();
                    socketMsg.AddString("usid", Usid);
                    socketMsg.AddString("rid", GameStart.rid);
                    SocketUtils.SendMessage(DalledorSocket.GAME_OVER_FINAL_EVENT, socketMsg.ToJsonObjectString());
                }

            }
        }
        // Game Over In Case of History scene.
        else
        {
            // Replay: only the popup text changes, and the rating shown is the viewer's post-game
            // rating from the record.
            winColor.text = winner.ToString() + " Wins";
            winText.text = (winner == Turn.Black ? gameHistory.bname : gameHistory.wname) + " wins" + (method == WinMethod.NoMoreMoves ? string.Empty : " by " + winMethod[(int)method]);
            latestRating.text = Usid.Equals(gameHistory.black_customer_usid) ? gameHistory.black_elo_post.ToString() : gameHistory.white_elo_post.ToString();
        }
        
        // Both modes finish by showing the menu button and, after the display thread's one-second
        // wait, the game-over popup.
        topMenuButton.SetActive(true);
        // Display game over popup
        displayPopupGameObject = gameOverPopUp;
        StartDisplayThread();
    }
    
    // Triggered when gover is recieved from server
    void GameOverHandler(string result)
    {
        // Stored before GameOver runs, which sends GameOver down its answering path. Events
        // carrying this player's own id are stored but not acted on. Others are mapped back by
        // name, where a turn of "Black" means Black and anything else means White; a method that
        // matches none of the five names checked, such as Disconnected, is ignored.
        gameOverEvent = JsonUtility.FromJson<GameOverEvent>(result);
        Util.ShowLogs("GameOverEvent Recieved : " + gameOverEvent.ToJsonString());
        if (!gameOverEvent.usid.Equals(Usid))
        {
            if (gameOverEvent.method.Equals(WinMethod.Abort.ToString()))
                GameOver(gameOverEvent.turn.Equals("Black") ? Turn.Black : Turn.White, WinMethod.Abort);
            else if (gameOverEvent.method.Equals(WinMethod.NoMoreMoves.ToString()))
                GameOver(gameOverEvent.turn.Equals("Black") ? Turn.Black : Turn.White, WinMethod.NoMoreMoves);
            else if (gameOverEvent.method.Equals(WinMethod.Resignation.ToString()))
                GameOver(gameOverEvent.turn.Equals("Black") ? Turn.Black : Turn.White, WinMethod.Resignation);
            else if (gameOverEvent.method.Equals(WinMethod.TimeUp.ToString()))
                GameOver(gameOverEvent.turn.Equals("Black") ? Turn.Black : Turn.White, WinMethod.TimeUp);
            else if (gameOverEvent.method.Equals(WinMethod.AutoResign.ToString()))
                GameOver(gameOverEvent.turn.Equals("Black") ? Turn.Black : Turn.White, WinMethod.AutoResign);
        }
    }

    // Triggered when background is recieved from server
    void GameBackGroundHandler(string result)
    {
        // result is the id of the player who minimized. The countdown starts only if that player
        // has over 60 seconds left, e.g. 75 seconds gives diff 15 and starts the 59-second
        // countdown; with 60 or less, nothing happens.
        minimizeUsid = result;
        var diff = minimizeUsid.Equals(GameStart.bUSID) ? BlackTime - 60 : WhiteTime - 60;
        Debug.Log("Time difference : " + diff);
        if (diff > 0)
        {
            Debug.Log("Time difference greater then 60f");
            appMinimizeTimer = 59f;
            isAppMinimized = true;
        }
    }

    // Triggered when foreground is recieved from server
    void GameForeGroundHandler(string result)
    {
        // Coming back to the foreground cancels the minimized countdown and clears both status
        // labels.
        isAppMinimized = false;
        bottomAutoResign.SetActive(false);
        topAutoResign.SetActive(false);
    }

    // Triggered when user left event found
    void UserLeftCallBack(string userId)
    {
        // Clears stale status labels; UserLeftHandler writes the new countdown on the next frame.
        isUserLeft = true;
        leftUserId = userId;
        topAutoResign.SetActive(false);
        bottomAutoResign.SetActive(false);
    }

    // Triggered when Reconnect is recieved
    void ReconnectCallBack(string usid)
    {
        // Any reconnect clears the paused and minimized states. If the id is this player's, the
        // socket counts as connected again and a fresh reconnect thread is prepared for a later
        // drop; otherwise the opponent is back and the user-left countdown is reset.
        IsGamePaused = false;
        isAppMinimized = false;
        topAutoResign.SetActive(false);
        bottomAutoResign.SetActive(false);
        if (usid.Equals(Usid))
        {
            IsSockectDisconnect = false;
            Debug.Log("Get the rejoin for usid : " + usid);
            socketReconnectTimer = 59f;
            if (sendReconnectThread == null)
                sendReconnectThread = new Thread(SendReconnectMessage);
        }
        else
        {
            isUserLeft = false;
            isLeftTimerSet = false;
            leftTimer = 59f;
        }
    }

    // Displaying user details when name, picture or flag pressed.
    public void ShowUserDetail(string playerSelected)
    {
        // Live games pass a Content built from GameStart for the chosen side and no id. Replays
        // pass only an id: the viewer's for "bottom", the other stored player's for "top".
        UserProfile profilePopup = FindObjectOfType<UserProfile>();
        Content otherUserDetail = IsSearchScene ? GetContentObject(playerSelected.Equals("top") ? topPlayer : bottomPlayer) : null;
        string otherUserUsId = !IsSearchScene ? (playerSelected.Equals("bottom") ? Usid : (Usid.Equals(gameHistory.black_customer_usid) ? gameHistory.white_customer_usid : gameHistory.black_customer_usid)) : null;

        profilePopup.LoadGameProfileData(otherUserUsId, otherUserDetail);
        topMenuButton.SetActive(false);
    }

    // Handles both players back press event
    public void BackButtonPressedEvent()
    {
        // Before any move, back acts only while black is to move and aborts the game, naming the
        // local player's colour as the aborting side.
        if (InitialPositions.Count == 0)
        {
            if (Usid.Equals(GameStart.bUSID) && PlayerTurn == Turn.Black)
                GameOver(Turn.Black, WinMethod.Abort);
            else if (Usid.Equals(GameStart.wUSID) && PlayerTurn == Turn.Black)
                GameOver(Turn.White, WinMethod.Abort);
            return;
        }
        else if(InitialPositions.Count == 1)
        {
            // After black's first move, with white to move, the white player aborts, while the
            // black player resigns and white wins.
            if (Usid.Equals(GameStart.bUSID) && PlayerTurn == Turn.White)
                GameOver(Turn.White, WinMethod.Resignation);
            else if (Usid.Equals(GameStart.wUSID) && PlayerTurn == Turn.White)
                GameOver(Turn.White, WinMethod.Abort);
            return;
        }

        // After the opening, back means the local player resigns whatever the turn, and the
        // opponent's colour is passed as the winner.
        if (Usid.Equals(GameStart.bUSID) &&  PlayerTurn == Turn.Black)
            GameOver(Turn.White, WinMethod.Resignation);
        else if (Usid.Equals(GameStart.bUSID) && PlayerTurn == Turn.White)
            GameOver(Turn.White, WinMethod.Resignation);
        else if (Usid.Equals(GameStart.wUSID) && PlayerTurn == Turn.Black)
            GameOver(Turn.Black, WinMethod.Resignation);
        else if (Usid.Equals(GameStart.wUSID) && PlayerTurn == Turn.White)
            GameOver(Turn.Black, WinMethod.Resignation);
    }
    
    // Close all the game over popup
    public void ClosePopups()
    {
        // Hides the popup shown last and stops the display thread, which ClosePopups then clears.
        displayPopupGameObject.SetActive(false);
        StopDisplayThread();
    }

    // Holds whose turn it is
    public enum Turn
    {
        /// <summary>
        /// GameOverHandler maps the server's turn string "Black" to Black and any other value to
        /// White.
        /// </summary>
        Black, White
    }

    // Holds different method of win
    public enum WinMethod
    {
        /// <summary>
        /// The order must match the winMethod array, which GameOver indexes by (int)method.
        /// </summary>
        NoMoreMoves, TimeUp, Resignation, Abort, Disconnected, AutoResign
    }

}
