/*
 * Tests of single rules and error paths, run through the game's own classes in scenes the host
 * loads, with private fields read and written through TestGame's Get, Set and Invoke. LiveGame
 * signs a player in and opens GameScene, then fills the instance fields the board tests share.
 * Arrange lays out pieces, Move feeds a server-style echo into CheckersBoard.MoveDice, and
 * Snapshot flattens the board so two states can be compared. Search and Socket build the search
 * scene and a socket with recording callbacks. xUnit creates a new instance for each test and
 * calls Dispose afterwards, which stops the game's threads and closes the shared socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using WebSocketSharp;
using Xunit;
using static TestGame;

/// <summary>
/// The rules, branches and error paths the jobs rest on, through the game's own classes in the
/// scenes the host builds.
/// </summary>
public class RulesTests : IDisposable
{
    /// <summary>
    /// The usid of the signed-in player, set by LiveGame.
    /// </summary>
    string usid;
    /// <summary>
    /// A random usid for the opponent; Move sends it as the mover's id on the opponent's turns.
    /// </summary>
    string other;
    /// <summary>
    /// Found after GameScene has loaded, so these two fields are valid only after LiveGame.
    /// </summary>
    GameSettings settings;
    CheckersBoard board;

    #region Board and moves

    /// <summary>
    /// The first item in the layout is the piece under test; slots are "xy" in the order Squares
    /// lists them. For "B63 W53 W33 W13" the piece at (6,3) can stop after one, two or three jumps,
    /// at 43, 23 and 03. Two pieces in a row, a landing square off the board, or a diagonal
    /// neighbour give no slot. In "B63 W53 W33 B23" the line ends at 43 because the next landing
    /// square holds a piece.
    /// </summary>
    [Theory]
    [InlineData("B33 W23", "13")]
    [InlineData("B33 W43", "53")]
    [InlineData("B33 W34", "35")]
    [InlineData("B33 W32", "31")]
    [InlineData("B63 W53 W33 W13", "03 23 43")]
    [InlineData("B13 W23 W43 W63", "33 53 73")]
    [InlineData("B31 W32 W34 W36", "33 35 37")]
    [InlineData("B36 W35 W33 W31", "30 32 34")]
    [InlineData("B23 W13", "03")]
    [InlineData("B53 W63", "73")]
    [InlineData("B33 W23 W12 W14", "13")]
    [InlineData("B63 W53 W33 B23", "43")]
    [InlineData("B33 W23 W13", "")]
    [InlineData("B13 W03", "")]
    [InlineData("B63 W73", "")]
    [InlineData("B31 W30", "")]
    [InlineData("B36 W37", "")]
    [InlineData("B33 W44 W22", "")]
    public void CheckMovesMarksEachLandingSquareOfAStraightJumpLine(string layout, string slots)
    {
        LiveGame(true);
        Arrange(layout);
        // The digits are read as characters, so "B33" gives x = 3 and y = 3.
        int x = layout[1] - '0';
        int y = layout[2] - '0';
        Piece piece = board.Pieces[x, y];
        piece.CheckMoves(x, y);
        Assert.Equal(slots, string.Join(" ", Squares(board.ValidSlots)));
        // The piece is Moveable exactly when at least one landing square was marked.
        Assert.Equal(slots.Length > 0, piece.Moveable);
    }

    [Fact]
    public void AnEchoedMoveIsPlayedAndPassesTheTurn()
    {
        LiveGame(true);
        // A black jump from (1,3) to (3,3) passes the turn to white.
        Move(1, 3, 3, 3);
        Assert.Equal(GameSettings.Turn.White, settings.PlayerTurn);
        // Row y = 3 starts at index 24: W on (0,3), the start and jumped squares empty, B on
        // (3,3).
        Assert.Equal("W..B", Snapshot().Substring(3 * 8, 4));
        Move(4, 5, 4, 3);
        Assert.Equal(GameSettings.Turn.Black, settings.PlayerTurn);
        // MovesList keeps each move as "x1:y1:x2:y2".
        Assert.Equal("1:3:3:3,4:5:4:3", string.Join(",", settings.MovesList));
    }

    [Fact]
    public void AnEchoedJumpOntoAPieceLeavesTheBoardAndTheTurn()
    {
        LiveGame(true);
        string start = Snapshot();
        // (1,5) is occupied, so the echo is ignored: the board, the turn and MoveIndex stay
        // unchanged and no slots are left marked.
        Move(1, 3, 1, 5);
        Assert.Equal(start, Snapshot());
        Assert.Equal(GameSettings.Turn.Black, settings.PlayerTurn);
        Assert.Equal(0, settings.MoveIndex);
        Assert.Empty(Squares(board.ValidSlots));
    }

    /// <summary>
    /// W77 and B76 give white a jump of its own after black's move, so the game does not end and
    /// the turn can pass.
    /// </summary>
    [Theory]
    [InlineData("B13 W23 W43 W77 B76", 1, 3, 5, 3, "23 43")]
    [InlineData("B63 W53 W33 W77 B76", 6, 3, 2, 3, "53 33")]
    [InlineData("B31 W32 W34 W77 B76", 3, 1, 3, 5, "32 34")]
    [InlineData("B36 W35 W33 W77 B76", 3, 6, 3, 2, "35 33")]
    [InlineData("B03 W13 W33 W53 W77 B76", 0, 3, 6, 3, "13 33 53")]
    public void AJumpOverSeveralPiecesTakesEachOfThem(string layout, int x1, int y1, int x2, int y2, string taken)
    {
        LiveGame(true);
        Arrange(layout);
        // The captured pieces' objects are collected before the move, because their board squares
        // are set to null afterwards.
        List<GameObject> pieces = taken.Split(' ').Select(s => board.Pieces[s[0] - '0', s[1] - '0'].gameObject).ToList();
        Piece mover = board.Pieces[x1, y1];
        Move(x1, y1, x2, y2);
        Assert.Same(mover, board.Pieces[x2, y2]);
        Assert.True(board.Pieces[x1, y1] == null);
        // RemovedPiecePositions lists the captured squares in the order the jump passes them.
        Assert.Equal(taken, string.Join(" ", settings.RemovedPiecePositions.Select(v => (int)v.x + "" + (int)v.y)));
        Assert.All(taken.Split(' '), s => Assert.True(board.Pieces[s[0] - '0', s[1] - '0'] == null));
        Assert.All(pieces, p => Assert.False(p.activeSelf));
        // One jump adds a single entry holding the number of pieces it took.
        Assert.Equal(new[] { pieces.Count }, settings.NoOfTakenPieces);
        Assert.Equal(GameSettings.Turn.White, settings.PlayerTurn);
    }

    [Theory]
    [InlineData(true, "B00 W10 W77", "00 20", "Black Wins")]
    [InlineData(false, "B00 W10 W77 B76", "00 20,77 75", "White Wins")]
    public void AMoveThatLeavesTheOtherSideNoMoveWinsTheGame(bool black, string layout, string moves, string winner)
    {
        LiveGame(black);
        Arrange(layout);
        foreach (string move in moves.Split(','))
        {
            Assert.False(settings.IsGameOver);
            // Each move is "x1y1 x2y2", so characters 0, 1, 3 and 4 are the coordinates.
            Move(move[0] - '0', move[1] - '0', move[3] - '0', move[4] - '0');
        }
        Assert.True(settings.IsGameOver);
        Assert.Equal(winner, TextOf("GameSettings/winColor"));
        Assert.Equal("Ann wins", TextOf("GameSettings/winText"));
        // A win from 1200 against 1200 shows 1210.
        Assert.Equal("1210", TextOf("GameSettings/latestRating"));
        Assert.True(Until(() => Active("GameSettings/gameOverPopUp")));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AnEchoedMoveSetsTheMoversClockOnlyForItsOpponent(bool black)
    {
        LiveGame(black);
        Move(1, 3, 3, 3, 100);
        Move(4, 5, 4, 3, 90);
        float mine = black ? settings.BlackTime : settings.WhiteTime;
        float theirs = black ? settings.WhiteTime : settings.BlackTime;
        // Only the opponent's clock is set from the echo, at ti + 2: white moves second with 90,
        // giving 92, and black first with 100, giving 102. The player's own clock is left to run
        // and is only checked within a range.
        Assert.InRange(mine, 170f, 182f);
        Assert.Equal(black ? 92f : 102f, theirs);
    }

    [Fact]
    public void BackAndForwardThroughMovesPutTakenPiecesBackAndTakeThemAgain()
    {
        LiveGame(true);
        Arrange("B13 W23 W43 W77 B76");
        string start = Snapshot();
        Move(1, 3, 5, 3);
        string first = Snapshot();
        Move(7, 7, 7, 5);
        string second = Snapshot();
        Run("call GameUIButtonFunctions.BackwardMoveButton");
        Assert.Equal(first, Snapshot());
        Run("call GameUIButtonFunctions.BackwardMoveButton");
        Assert.Equal(start, Snapshot());
        // VisibleMove counts the moves shown, so stepping back twice reaches 0 and stepping
        // forward twice returns to 2.
        Assert.Equal(0, settings.VisibleMove);
        Run("call GameUIButtonFunctions.ForwardMoveButton");
        Assert.Equal(first, Snapshot());
        Run("call GameUIButtonFunctions.ForwardMoveButton");
        Assert.Equal(second, Snapshot());
        Assert.Equal(2, settings.VisibleMove);
    }

    [Fact]
    public void GoToMoveOnAnEarlierMovesTextShowsTheBoardAfterThatMove()
    {
        LiveGame(true);
        Move(1, 3, 3, 3);
        string first = Snapshot();
        Move(4, 5, 4, 3);
        // Run answers with text starting "called" once it has invoked GoToMove on the first move's
        // text object.
        Assert.StartsWith("called", Run("call GameSettings/movesTransform/Move Text(Clone) TopBarMoves.GoToMove"));
        Assert.Equal(1, settings.VisibleMove);
        Assert.Equal(first, Snapshot());
        // The move being shown is highlighted in yellow.
        Assert.Equal(Color.yellow, settings.MoveTexts[0].color);
    }

    /// <summary>
    /// Collects the marked squares x-major, as "xy" strings, which fixes the order the theory
    /// strings use.
    /// </summary>
    static IEnumerable<string> Squares(bool[,] marks)
    {
        List<string> found = new List<string>();
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                if (marks[x, y])
                {
                    found.Add(x + "" + y);
                }
            }
        }
        return found;
    }

    #endregion

    #region Game over

    [Fact]
    public void NoFirstMoveWithinTheWatchTimeAbortsTheGameOnBlacksSide()
    {
        LiveGame(true);
        // The private watch timer is cut to 1.5 seconds, so it runs out within the 5 seconds given
        // to Until.
        Set(settings, "watchTimer", 1.5f);
        Assert.True(Until(() => settings.IsGameOver, 5));
        Assert.Equal("Game Aborted", TextOf("GameSettings/winColor"));
        Assert.Equal("Ann aborted the game", TextOf("GameSettings/winText"));
        Assert.True(Until(() => Active("GameSettings/gameOverPopUp")));
    }

    [Fact]
    public void AMinimizedOpponentWhoseClockRunsOutOnTheirTurnLosesOnTime()
    {
        LiveGame(true);
        Move(1, 3, 3, 3);
        // A "gbackg" message carrying the opponent's usid marks the opponent as away, and a
        // 2-second clock then runs out on their turn.
        SocketFactory.GetSocket().OnMessageHandler(null, Message("{\"e\":\"gbackg\",\"m\":\"" + other + "\"}"));
        settings.WhiteTime = 2;
        Assert.True(Until(() => settings.IsGameOver, 5));
        Assert.Equal("Black Wins", TextOf("GameSettings/winColor"));
        Assert.Equal("Ann wins by Time Out", TextOf("GameSettings/winText"));
    }

    /// <summary>
    /// Leaving aborts until the signed-in player has made a move and resigns after that. As white
    /// with one move made, only black has moved, so white still aborts. After two moves the other
    /// side wins by resignation.
    /// </summary>
    [Theory]
    [InlineData(true, 0, "Game Aborted", "Ann aborted the game")]
    [InlineData(false, 0, "Game Aborted", "Ann aborted the game")]
    [InlineData(true, 1, "White Wins", "Bob wins by Resignation")]
    [InlineData(false, 1, "Game Aborted", "Ann aborted the game")]
    [InlineData(true, 2, "White Wins", "Bob wins by Resignation")]
    [InlineData(false, 2, "Black Wins", "Bob wins by Resignation")]
    public void LeavingAbortsBeforeOnesFirstMoveAndResignsAfter(bool black, int moves, string winner, string text)
    {
        LiveGame(black);
        if (moves > 0)
        {
            Move(1, 3, 3, 3);
        }
        if (moves > 1)
        {
            Move(4, 5, 4, 3);
        }
        Run("call GameUIButtonFunctions.OptionsButton");
        // The option's text reads "Resign" once any move has been made and is empty before that.
        Assert.Equal(moves > 0 ? "Resign" : "", TextOf("GameUIButtonFunctions/abortResignButtonText"));
        Run("call GameUIButtonFunctions.AbortResignOption");
        Run("call GameUIButtonFunctions.ConfirmAbort");
        Assert.True(settings.IsGameOver);
        Assert.Equal(winner, TextOf("GameSettings/winColor"));
        Assert.Equal(text, TextOf("GameSettings/winText"));
    }

    #endregion

    #region Rating and JSON

    /// <summary>
    /// The change depends on the K factor of the player's own rating: 10 at 1200, 5 above 2400, 15
    /// at 1100. For 1000 against 1400 the black player's expected score is 1/(1 + 10^(400/400)) =
    /// 1/11. A black win gives 30 × 10/11 ≈ 27.3, so 27; a white loss gives 20 × -10/11 ≈ -18.2, so
    /// -18.
    /// </summary>
    [Theory]
    [InlineData("Black", true, 1200, 1200, 10)]
    [InlineData("White", false, 1200, 1200, -10)]
    [InlineData("White", true, 2500, 2500, 5)]
    [InlineData("Black", false, 2401, 2401, -5)]
    [InlineData("Black", true, 2400, 2400, 10)]
    [InlineData("Black", true, 1100, 1100, 15)]
    [InlineData("White", false, 1100, 1100, -15)]
    [InlineData("Black", true, 1000, 1400, 27)]
    [InlineData("White", false, 1000, 1400, -18)]
    public void EloRatingChangeUsesTheKFactorOfThePlayersRating(string player, bool win, double black, double white, int change)
    {
        Assert.Equal(change, Util.CalculateEloRating(player, win, black, white));
    }

    [Fact]
    public void JsonObjectNestsObjectsAndWritesBracketedStringsRaw()
    {
        JSONObject inner = new JSONObject();
        inner.AddInt("x1", 1);
        inner.AddBoolean("ok", false);
        JSONObject outer = new JSONObject();
        outer.AddString("usid", "a b");
        outer.AddString("name", "say \"hi\" \\ bye\n");
        outer.AddJsonObject("move", inner);
        outer.AddString("list", "[1,2]");
        outer.AddString("map", "{\"k\":\"v\"}");
        outer.AddJsonObject("none", new JSONObject());
        // Quotes, backslashes and newlines are escaped, but strings starting with "[" or "{" go
        // out unquoted, and an empty nested object becomes "{}".
        Assert.Equal("{\"usid\":\"a b\",\"name\":\"say \\\"hi\\\" \\\\ bye\\n\",\"move\":{\"x1\":1,\"ok\":false},\"list\":[1,2],\"map\":{\"k\":\"v\"},\"none\":{}}", outer.ToJsonObjectString());
        Assert.Equal("{}", new JSONObject().ToJsonObjectString());
    }

    [Theory]
    [InlineData(0, "[]")]
    [InlineData(2, "[]")]
    public void JsonArrayOfNoOrOnlyEmptyObjectsIsTheEmptyArray(int empties, string json)
    {
        // Empty objects add nothing, so an array of them is written the same as no objects at all.
        JSONObject[] objects = Enumerable.Range(0, empties).Select(i => new JSONObject()).ToArray();
        Assert.Equal(json, new JSONObject().ToJsonArrayString(objects));
    }

    #endregion

    #region Socket, search and profile

    [Fact]
    public void AFrameOfSeveralMessagesIsDispatchedInOrder()
    {
        List<string> seen = new List<string>();
        DalledorSocket socket = Socket(seen);
        // A frame holds messages separated by newlines; "dummy" has no callback and leaves nothing
        // in the list, while the others keep their order.
        socket.OnMessageHandler(socket, Message("{\"e\":\"search\",\"m\":\"s\"}\n{\"e\":\"gstart\",\"m\":\"g\"}\n{\"e\":\"dummy\",\"m\":\"d\"}\n{\"e\":\"move\",\"m\":\"m\"}\n{\"e\":\"goverint\",\"m\":\"o\"}"));
        socket.CloseSocketConnection();
        Assert.Equal(new[] { "search s", "gstart g", "move m", "goverint o" }, seen);
    }

    [Theory]
    [InlineData("\"\"")]
    [InlineData("null")]
    public void AMoveWithAnEmptyBodyIsDropped(string body)
    {
        List<string> seen = new List<string>();
        DalledorSocket socket = Socket(seen);
        // An empty or null body drops only that move; the move after it in the same frame still
        // arrives.
        socket.OnMessageHandler(socket, Message("{\"e\":\"move\",\"m\":" + body + "}\n{\"e\":\"move\",\"m\":\"next\"}"));
        socket.CloseSocketConnection();
        Assert.Equal(new[] { "move next" }, seen);
    }

    [Theory]
    [InlineData("HC1001", 1)]
    [InlineData("HC1002", 0)]
    [InlineData("", 0)]
    public void OnlyErrorHC1001ReachesTheErrorCallback(string code, int calls)
    {
        List<string> seen = new List<string>();
        DalledorSocket socket = Socket(seen);
        socket.OnMessageHandler(socket, Message("{\"e\":\"error\",\"m\":\"" + code + "\"}"));
        socket.CloseSocketConnection();
        Assert.Equal(calls, seen.Count(m => m == "error HC1001"));
        // Codes other than HC1001 trigger no callback at all.
        Assert.Equal(calls, seen.Count);
    }

    [Fact]
    public void ASearchWithNoMatchIn45SecondsShowsSearchFailedAndClosesTheSocket()
    {
        SearchForPlayer search = Search();
        Assert.False(Active("SearchForPlayer/serachFailedPopup"));
        // The private countdown is cut to 1 second so that search failure comes within the
        // 5-second wait.
        Set(search, "searchTimer", 1f);
        Assert.True(Until(() => Active("SearchForPlayer/serachFailedPopup"), 5));
        // After the failure the factory's static socket field has to be null.
        Assert.Null(typeof(SocketFactory).GetField("socket", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
    }

    /// <summary>
    /// The retry count depends on the time left on the countdown, as these rows give it; with 8.5
    /// seconds left there is no retry.
    /// </summary>
    [Theory]
    [InlineData(30.5f, 3)]
    [InlineData(36.5f, 4)]
    [InlineData(17.5f, 1)]
    [InlineData(8.5f, 0)]
    public void UserNotFoundSpreadsTheRetriesOverTheTimeLeft(float left, int retries)
    {
        SearchForPlayer search = Search();
        Set(search, "searchTimer", left);
        SocketFactory.GetSocket().OnMessageHandler(null, Message("{\"e\":\"error\",\"m\":\"HC1001\"}"));
        Assert.Equal(retries, Get<int>(search, "retryCount"));
    }

    [Fact]
    public void AnErrorHC1001AfterTheRetriesEndedRetriesAgain()
    {
        SearchForPlayer search = Search();
        Set(search, "searchTimer", 8.5f);
        SocketFactory.GetSocket().OnMessageHandler(null, Message("{\"e\":\"error\",\"m\":\"HC1001\"}"));
        // Waiting for the retry thread to finish means the second error is taken after the earlier
        // retries have ended.
        Assert.True(Until(() => !Get<Thread>(search, "retry").IsAlive));
        Set(search, "searchTimer", 30.5f);
        SocketFactory.GetSocket().OnMessageHandler(null, Message("{\"e\":\"error\",\"m\":\"HC1001\"}"));
        // The later error starts a new set of retries from the time then left.
        Assert.Equal(3, Get<int>(search, "retryCount"));
        Assert.True(Get<Thread>(search, "retry").IsAlive);
    }

    [Fact]
    public void ASecondNetworkDropDuringASearchPausesTheCountdownOnlyWhileOffline()
    {
        SearchForPlayer search = Search();
        for (int drop = 0; drop < 2; drop++)
        {
            Engine.NetworkOn = false;
            Assert.True(Until(() => Active("SearchForPlayer/internetPopup")));
            Engine.NetworkOn = true;
            // After each reconnect the popup has to close and the retry thread has to finish
            // before the next drop.
            Assert.True(Until(() => !Active("SearchForPlayer/internetPopup") && !Get<Thread>(search, "retryThread").IsAlive));
        }
        // After two drops the countdown still has to run on and end in search failure.
        Set(search, "searchTimer", 1f);
        Assert.True(Until(() => Active("SearchForPlayer/serachFailedPopup"), 5));
    }

    [Fact]
    public void AFailedFetchOfTheOwnDetailsAfterAGameKeepsTheSavedOnes()
    {
        string me = SignIn("Ann");
        string saved = Util.GetPreference(Constants.USER_DETAIL_OBJECT);
        // This flag and the dropped network make the menu ask for the player's details while
        // offline.
        Util.SavePreference(Constants.IS_MENU_TAPPED, "true");
        Engine.NetworkOn = false;
        string log = Output(() =>
        {
            SceneManager.LoadScene(Constants.MENU_SCENE);
            // A condition that is always false just waits the full second.
            Until(() => false, 1);
        });
        // The details callback must not run, so the saved details and user id stay as they were.
        Assert.DoesNotContain("MenuPanel.UserDetailsCallBack", log);
        Assert.Equal(saved, Util.GetPreference(Constants.USER_DETAIL_OBJECT));
        Assert.Equal(me, Util.GetPreference(Constants.USER_ID));
    }

    [Theory]
    [InlineData("none", "addFriendButton")]
    [InlineData("mine", "cancelRequestButton")]
    [InlineData("theirs", "acceptRequestButton")]
    [InlineData("friends", "unfriendButton")]
    public void AProfileShowsTheOneFriendButtonOfItsStatus(string relation, string button)
    {
        string me = SignIn("Ann");
        string them = Guid.NewGuid().ToString("N");
        if (relation != "none")
        {
            ServerCommunication server = new ServerCommunication();
            int created = -1;
            // The insert's status is recorded, and 0 is the value expected for a new entry.
            server.SetFriendRequestStatusCallBack(result => created = result);
            bool theirs = relation == "theirs";
            // Who made the request depends on the relation: the other player for "theirs", the
            // signed-in player otherwise; status 1 marks the two as friends.
            Await(server.InsertNewFriendRequestEntery(new FriendRequest { req_usid = theirs ? them : me, acc_usid = theirs ? me : them, status = relation == "friends" ? 1 : 0 }));
            Assert.Equal(0, created);
        }
        UserProfile profile = UnityEngine.Object.FindObjectOfType<UserProfile>();
        profile.LoadProfileData(new Content { usid = them, customer_first_name = "Bob", country = "N.A", profile_picture_url = "http://" + TestGame.Address + "/photo.png", create_datetime = "2019-03-05T10:00:00" });
        string[] buttons = { "addFriendButton", "acceptRequestButton", "cancelRequestButton", "unfriendButton" };
        Assert.True(Until(() => profile.IsProfileOpen && buttons.Any(b => Active("UserProfile/" + b))));
        // An extra 0.3 seconds lets any late button appear before checking that only one button is
        // shown.
        Until(() => false, 0.3);
        Assert.Equal(new[] { button }, buttons.Where(b => Active("UserProfile/" + b)));
    }

    #endregion

    #region Helpers

    /// <summary>
    /// A player signed in and searching, alone, in SearchingScene.
    /// </summary>
    static SearchForPlayer Search()
    {
        SignIn("Ann");
        Run("call MainPanel.PlayGame");
        Assert.True(Until(() => TestGame.Scene == Constants.SEARCHING_SCENE));
        // The search scene's component lets tests read and set its private timer and retry fields.
        return UnityEngine.Object.FindObjectOfType<SearchForPlayer>();
    }

    /// <summary>
    /// A game socket connected to the server stand-in whose callbacks note "event body".
    /// </summary>
    static DalledorSocket Socket(List<string> seen)
    {
        // Start with a new id gives the socket a player to connect as.
        Start(Guid.NewGuid().ToString("N"), "Ann");
        DalledorSocket socket = new DalledorSocket();
        socket.SetSearchResultCallBack(m => seen.Add("search " + m));
        socket.SetGameStartCallBack(m => seen.Add("gstart " + m));
        socket.SetPlayerMoveCallBack(m => seen.Add("move " + m));
        socket.SetGameOverCallBack(m => seen.Add("goverint " + m));
        // The error callback takes no message, so its entry is fixed text.
        socket.SetErrorCallBack(() => seen.Add("error HC1001"));
        return socket;
    }

    /// <summary>
    /// A text frame as websocket-sharp hands it to OnMessage.
    /// </summary>
    static MessageEventArgs Message(string data)
    {
        // Picks the non-public constructor whose second parameter is the payload bytes.
        ConstructorInfo constructor = typeof(MessageEventArgs).GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)
            .First(c => c.GetParameters().Length == 2 && c.GetParameters()[1].ParameterType == typeof(byte[]));
        // The first parameter is an enum, so value 1 is built through Enum.ToObject for whatever
        // type that parameter has.
        object text = Enum.ToObject(constructor.GetParameters()[0].ParameterType, 1);
        return (MessageEventArgs)constructor.Invoke(new[] { text, System.Text.Encoding.UTF8.GetBytes(data) });
    }

    /// <summary>
    /// A signed-in player in a live GameScene opened as the search scene opens it, as black or white
    /// against another usid, once the players are shown.
    /// </summary>
    void LiveGame(bool black)
    {
        usid = SignIn("Ann");
        other = Guid.NewGuid().ToString("N");
        string photo = "http://" + TestGame.Address + "/photo.png";
        GameStart start = new GameStart
        {
            rid = Guid.NewGuid().ToString(),
            bUSID = black ? usid : other,
            wUSID = black ? other : usid,
            bFName = black ? "Ann" : "Bob",
            wFName = black ? "Bob" : "Ann",
            bRating = 1200,
            wRating = 1200,
            bProfPic = photo,
            wProfPic = photo,
            bCountry = "India",
            wCountry = "N.A"
        };
        // Marking the search scene as the previous scene and saving GameStart makes GameScene open
        // as it does after a match.
        Util.SavePreference(Constants.PREVIOUS_SCENE, Constants.SEARCHING_SCENE);
        Util.SavePreference(Constants.GAME_START_OBJECT, JsonUtility.ToJson(start));
        SceneManager.LoadScene(Constants.GAME_SCENE);
        // The private isGameStarted flag is set only after the players are shown, and the board
        // tests need that before they move.
        Assert.True(Until(() => TestGame.Scene == Constants.GAME_SCENE && Get<bool>(UnityEngine.Object.FindObjectOfType<GameSettings>(), "isGameStarted")));
        settings = UnityEngine.Object.FindObjectOfType<GameSettings>();
        board = UnityEngine.Object.FindObjectOfType<CheckersBoard>();
    }

    /// <summary>
    /// Clears the board and places pieces: "B13 W23" is black on (1,3), white on (2,3).
    /// </summary>
    void Arrange(string layout)
    {
        // Existing pieces are hidden and reused, so a layout cannot hold more pieces of a colour
        // than the board started with.
        List<Piece> pieces = board.Pieces.Cast<Piece>().Where(p => p != null).ToList();
        pieces.ForEach(p => p.gameObject.SetActive(false));
        board.Pieces = new Piece[8, 8];
        board.ValidSlots = new bool[8, 8];
        foreach (string item in layout.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            // Each item takes the first hidden piece of its colour, which was made active for an
            // earlier item no longer counts as hidden.
            Piece piece = pieces.First(p => !p.gameObject.activeSelf && p.pieceColor == (item[0] == 'B' ? Piece.PieceColors.Black : Piece.PieceColors.White));
            piece.gameObject.SetActive(true);
            board.Pieces[item[1] - '0', item[2] - '0'] = piece;
            // Setting the array entry alone does not move the piece, so PositionPiece places its
            // object on the square.
            board.PositionPiece(piece, item[1] - '0', item[2] - '0');
        }
    }

    /// <summary>
    /// A move as the server echoes it to both players, by the side whose turn it is.
    /// </summary>
    void Move(int x1, int y1, int x2, int y2, float time = 100)
    {
        // The move is the signed-in player's when the side to move matches that player's colour in
        // GameStart.
        bool mine = (settings.PlayerTurn == GameSettings.Turn.Black) == (settings.GameStart.bUSID == usid);
        // ti is the mover's time, which the receiving side uses for the opponent's clock, and tu
        // is the turn's enum name.
        Moves move = new Moves { x1 = x1, y1 = y1, x2 = x2, y2 = y2, id = mine ? usid : other, ti = time, tu = settings.PlayerTurn.ToString() };
        board.MoveDice(JsonUtility.ToJson(move));
    }

    /// <summary>
    /// The board by rows from y = 0: B or W for a piece in play, x for one taken but still on its
    /// square, . for none.
    /// </summary>
    string Snapshot()
    {
        char[] squares = new char[64];
        for (int i = 0; i < 64; i++)
        {
            // Index i maps to x = i % 8 and y = i / 8, so each block of 8 characters is one row.
            Piece p = board.Pieces[i % 8, i / 8];
            squares[i] = p == null ? '.' : !p.gameObject.activeSelf ? 'x' : p.pieceColor == Piece.PieceColors.Black ? 'B' : 'W';
        }
        return new string(squares);
    }

    public void Dispose()
    {
        // The game's private thread stops are called so no background thread outlives the test.
        GameSettings game = UnityEngine.Object.FindObjectOfType<GameSettings>();
        if (game != null)
        {
            Invoke(game, "StopDummyThread");
            Invoke(game, "StopThread");
        }
        SearchForPlayer search = UnityEngine.Object.FindObjectOfType<SearchForPlayer>();
        if (search != null)
        {
            // The search scene's OnDestroy is invoked directly to end its timers and retries.
            Invoke(search, "OnDestroy");
        }
        // Closing the shared socket lets the next test's GetSocket start a new connection.
        SocketFactory.CloseSocket();
    }

    #endregion
}
