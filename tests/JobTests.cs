/*
 * End-to-end tests that drive the game the way a player would, through TestGame's text commands
 * ("call Class.Method", "tap path", "key Escape", "move", "push"). Each test then asserts on the
 * scene name and on UI texts by polling with Until. Server state a job depends on is written
 * directly with ServerCommunication and awaited with Await, and Restart then reloads so the UI
 * reads it back. Tests that change process-wide state, such as the preferences file behind
 * Engine.PrefsFile or the current culture, put it back in a finally block so later tests start
 * from the defaults.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>
/// One test a job of the game, from the start, as a player runs it.
/// </summary>
public class JobTests
{
    [Fact]
    public void SignInRegistersANewPlayerAndSendsAKnownOneToTheMenu()
    {
        // A new random id means the server has no player for it yet, so the first log-in takes the
        // registration path to the welcome scene, while the later log-ins with the same id go
        // straight to the menu.
        string facebookId = Guid.NewGuid().ToString("N");
        Start(facebookId, "Ann");
        // This preference must already hold this value right after Start, before any log-in call
        // has been made.
        Assert.Equal("1000000000001", Util.GetPreference(Constants.IN_MOBI_320_50));
        Run("call LogInScene.LogIn");
        // Until's result is asserted so that a scene which never arrives fails the test instead of
        // passing silently.
        Assert.True(Until(() => Scene == Constants.WELCOME_SCENE));
        Assert.Equal("Ann", Util.GetUserDetails().customer_first_name);

        Run("call WelcomeScene.GoToMenu");
        Assert.True(Until(() => Scene == Constants.MENU_SCENE));
        Run("call MenuPanel.Logout");
        Assert.True(Until(() => Scene == Constants.LOGIN_SCENE));
        // The player now exists on the server, so logging in again skips the welcome scene and
        // lands on the menu.
        Run("call LogInScene.LogIn");
        Assert.True(Until(() => Scene == Constants.MENU_SCENE));

        // After a restart the kept session must reopen on the menu without any log-in call.
        Restart();
        Assert.True(Until(() => Scene == Constants.MENU_SCENE));
    }

    [Fact]
    public void MenuShowsTheProfileAndEscapeClosesAnOpenPopup()
    {
        SignIn("Cat");
        // The menu shows the first name passed to SignIn followed by "Tester", and the rating
        // starts at 1200.
        Assert.True(Until(() => TextOf("MenuPanel/playerName") == "Cat Tester"));
        Assert.Equal("1200", TextOf("MenuPanel/playerEloRating"));

        Run("call MenuPanel.OpenRules");
        Assert.True(Active("Rules/Texts"));
        // Opening the rules hides the main menu button, so Escape has to clear RulesOpen and also
        // bring the button back.
        Assert.False(Active("MainPanel/menuButton"));
        Run("key Escape");
        Assert.False(UnityEngine.Object.FindObjectOfType<MenuPanel>().RulesOpen);
        Assert.False(Active("Rules/Texts"));
        Assert.True(Active("MainPanel/menuButton"));
    }

    [Fact]
    public void HistoryListsAStoredGameAndItsRowReplaysItToTheResult()
    {
        // The game as GameSettings stores it when Ann (black) resigns on her turn after Bob's reply.
        string bob = SignIn("Bob");
        // The second player signs in last, so that player is the one on screen; the first usid is
        // kept for the stored game's white side.
        string ann = SignIn("Ann");
        // Waiting for the history status means the history list has been built before the stored
        // game is inserted.
        Assert.True(Until(() => Active("GameHistoryList/historyStatus")));
        // Moves are "x1:y1:x2:y2" joined by commas: black jumps from (1,3) to (3,3), then white
        // from (6,3) to (4,3); "0-1" is a white win that moves both players 10 points from 1200.
        Await(new ServerCommunication().InsertGameOverData(new GameOverData
        {
            black_customer_usid = ann, white_customer_usid = bob, result = "0-1", moves = "1:3:3:3,6:3:4:3",
            black_elo_pre = 1200, white_elo_pre = 1200, black_elo_post = 1190, white_elo_post = 1210,
            bname = "Ann", wname = "Bob", bcountry = "N.A", wcountry = "N.A", win_method = "Resignation"
        }));

        // The restart makes the history list fetch again, so the inserted game appears as a row.
        Restart();
        const string row = "GameHistoryList/content/History Row(Clone)";
        // The row names the opponent with their rating after the game, and it is judged from the
        // signed-in player's side, who lost.
        Assert.True(Until(() => Active(row) && TextOf(row + "/Name") == "Bob (1210)"));
        Assert.Equal("LOST", TextOf(row + "/won image/won text"));

        Run("tap " + row);
        Assert.True(Until(() => Scene == Constants.GAME_SCENE));
        Assert.True(Until(() => Active("GameSettings/gameOverPopUp")));
        CheckersBoard board = UnityEngine.Object.FindObjectOfType<CheckersBoard>();
        // Replaying both jumps leaves black on (3,3) and white on (4,3), and the squares each
        // piece jumped over, (2,3) and (5,3), are empty.
        Assert.Equal(Piece.PieceColors.Black, board.Pieces[3, 3].pieceColor);
        Assert.Null(board.Pieces[2, 3]);
        Assert.Equal(Piece.PieceColors.White, board.Pieces[4, 3].pieceColor);
        Assert.Null(board.Pieces[5, 3]);
        // The bottom label belongs to the viewing player and the top one to the opponent.
        Assert.Equal("LOST", TextOf("GameSettings/bottomAutoResign"));
        Assert.Equal("WON", TextOf("GameSettings/topAutoResign"));
        Assert.Equal("White Wins", TextOf("GameSettings/winColor"));
        Assert.Equal("Bob wins by Resignation", TextOf("GameSettings/winText"));
    }

    [Fact]
    public void ProfilePopupSendsAFriendRequestAndTheOtherPlayerAcceptsIt()
    {
        // Each player gets their own temporary preferences file, so each keeps separate device
        // state.
        string annDevice = Path.GetTempFileName(), bobDevice = Path.GetTempFileName();
        try
        {
            string bob = SignIn("Bob", bobDevice);
            // The second player signs in last and is the one who opens the first player's profile.
            string ann = SignIn("Ann", annDevice);
            Run("call UserProfile.GetUserDetails " + bob);
            Assert.True(Until(() => Active("UserProfile/addFriendButton")));
            Assert.Equal("Bob", TextOf("UserProfile/playerName"));
            Run("call UserProfile.AddFriendButtonTapped");
            Run("call UserProfile.AddFriendYesButtonTapped");
            // Confirming the request swaps the add button for the cancel button.
            Assert.True(Until(() => Active("UserProfile/cancelRequestButton")));
            Assert.False(Active("UserProfile/addFriendButton"));

            // Pointing the preferences at the first player's file before restarting resumes that
            // player's session, which now has the pending request.
            Engine.PrefsFile = bobDevice;
            Restart();
            Assert.True(Until(() => Scene == Constants.MENU_SCENE));
            Run("call UserProfile.GetUserDetails " + ann);
            Assert.True(Until(() => Active("UserProfile/acceptRequestButton")));
            Run("call UserProfile.AcceptRequestYesButtonTapped");
            Assert.True(Until(() => Active("UserProfile/unfriendButton")));
            Assert.False(Active("UserProfile/acceptRequestButton"));
        }
        finally
        {
            // Clearing the path returns later tests to the default preferences before the
            // temporary files are deleted.
            Engine.PrefsFile = null;
            File.Delete(annDevice);
            File.Delete(bobDevice);
        }
    }

    [Fact]
    public void SearchPairsTwoPlayersWhoseMoveIsEchoedAndWhoseResignationIsRatedAndStored()
    {
        string ann = SignIn("Ann");
        Run("call MainPanel.PlayGame");
        Assert.True(Until(() => Scene == Constants.SEARCHING_SCENE));
        // A name outside ASCII, and a device whose numbers take a decimal comma.
        CultureInfo culture = CultureInfo.CurrentCulture;
        // This is set only after the signed-in player has started searching, so the opponent's
        // sign-in, the pairing and the moves all run under it.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            using (Opponent bob = new Opponent("Björn"))
            {
                bob.SignInAndSearch();
                // Pairing can take longer than Until's default wait, so this wait is given 20.
                Assert.True(Until(() => Active("SearchForPlayer/oppPlayerName") && TextOf("SearchForPlayer/oppPlayerName") == "Björn", 20));
                Assert.True(Until(() => Scene == Constants.GAME_SCENE));
                Assert.True(Until(() => TextOf("GameSettings/topPlayerName") == "Björn (1200)"));
                // Poll checks the opponent's side of the game as well as this player's.
                Assert.True(bob.Poll("scene GameScene"));

                Run("move 1 3 3 3");
                CheckersBoard board = UnityEngine.Object.FindObjectOfType<CheckersBoard>();
                // The move is applied only once the echo arrives, so the wait covers both the
                // start square and the jumped square being cleared.
                Assert.True(Until(() => board.Pieces[3, 3] != null && board.Pieces[2, 3] == null && board.Pieces[1, 3] == null));
                Assert.Equal(Piece.PieceColors.Black, board.Pieces[3, 3].pieceColor);
                // The opponent has to see the same row 3 after the jump.
                Assert.True(bob.Poll("3 W . . B . B W B"));

                Run("call GameUIButtonFunctions.OptionsButton");
                // After the player's own first move this option resigns rather than aborts, so
                // white wins.
                Run("call GameUIButtonFunctions.AbortResignOption");
                Run("call GameUIButtonFunctions.ConfirmAbort");
                Assert.True(Until(() => Active("GameSettings/gameOverPopUp")));
                Assert.Equal("White Wins", TextOf("GameSettings/winColor"));
                Assert.Equal("Björn wins by Resignation", TextOf("GameSettings/winText"));
                // The loss from 1200 is shown as a 10-point drop.
                Assert.Equal(" (-10)", TextOf("GameSettings/reducedRating"));
                Assert.True(bob.Poll("GameSettings/winColor \"White Wins\""));

                // The signed-in player is black, so the opponent's usid is the white one in
                // GameStart.
                string bobUsid = UnityEngine.Object.FindObjectOfType<GameSettings>().GameStart.wUSID;
                Assert.True(Until(() => UserOnServer(ann).rating == 1190 && UserOnServer(bobUsid).rating == 1210));
                Assert.Equal(1, UserOnServer(ann).total_games_lost_as_black);
                History stored = null;
                ServerCommunication server = new ServerCommunication();
                // If the callback gets null, stored stays null and the next assert fails; Single
                // throws unless the history holds exactly one game.
                server.SetGameHistoryCallBack(history => stored = history?.adoopemessage.Single());
                Await(server.GetGameHistoryData(ann));
                Assert.NotNull(stored);
                // The stored game has only the one move made before resigning.
                Assert.Equal(new[] { bobUsid, "0-1", "Resignation", "1:3:3:3" }, new[] { stored.white_customer_usid, stored.result, stored.win_method, stored.moves });

                Run("call GameUIButtonFunctions.TopMenuButton");
                // The menu has to show the rating after the game, 1190, not the cached 1200.
                Assert.True(Until(() => Scene == Constants.MENU_SCENE && TextOf("MenuPanel/playerEloRating") == "1190"));
            }
        }
        finally
        {
            // The saved culture is put back even when an assert fails, so later tests parse
            // numbers as usual.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void FriendsSceneAcceptMovesARequestIntoTheFriendsList()
    {
        string bob = SignIn("Bob");
        string ann = SignIn("Ann");
        ServerCommunication server = new ServerCommunication();
        // A callback is registered before the insert; here the returned status is discarded.
        server.SetFriendRequestStatusCallBack(result => { });
        // The request goes from the first player to the second, who is the one signed in.
        Await(server.InsertNewFriendRequestEntery(new FriendRequest { req_usid = bob, req_name = "Bob", acc_usid = ann, acc_name = "Ann" }));

        Run("call MainPanel.GoToFriends");
        Assert.True(Until(() => Scene == Constants.FRIEND_REQUEST_SCENE));
        Run("call FriendsRequestsMenu.GoToRequests");
        const string request = "FriendsRequestsMenu/requestsPage/content/Request Row(Clone)";
        Assert.True(Until(() => Active(request) && TextOf(request + "/Name&Elo") == "Bob"));
        Assert.StartsWith("Request since: ", TextOf(request + "/RequestSince"));
        Run("tap " + request + "/Accept Button");
        // An accepted request leaves the requests page.
        Assert.True(Until(() => !Active(request)));

        Run("call FriendsRequestsMenu.GoToFriends");
        const string friend = "FriendsRequestsMenu/friendsPage/content/Friend Row(Clone)";
        Assert.True(Until(() => Active(friend) && TextOf(friend + "/Name&Elo") == "Bob"));
        // The month name comes from MONTHS at index Month - 1, so March reads from index 2.
        Assert.Equal("Friend since: " + Constants.MONTHS[DateTime.Now.Month - 1] + " " + DateTime.Now.Year, TextOf(friend + "/FriendsSince"));

        // Tapping the friend's picture opens that friend's profile, and Escape must close only the
        // profile and stay in the friends scene.
        Run("tap " + friend + "/Playermask/mask holder/image");
        UserProfile profile = UnityEngine.Object.FindObjectOfType<UserProfile>();
        Assert.True(Until(() => profile.IsProfileOpen));
        Run("key Escape");
        Assert.True(Until(() => !profile.IsProfileOpen));
        Assert.Equal(Constants.FRIEND_REQUEST_SCENE, Scene);
    }

    [Fact]
    public void MenuSetsUpPushOnceAndSendsTheDeviceTokenToTheServer()
    {
        // DalledorNotification counts its set-ups for the app's process; this test is a new run.
        typeof(DalledorNotification).GetField("count", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
        string usid = SignIn("Dan");
        // The device token is sent to the server as part of the menu's set-up, so the test waits
        // until the server holds the current token.
        Assert.True(Until(() => UserOnServer(usid).device_token == Firebase.Messaging.FirebaseMessaging.Token));
        // Output captures what the push logs, and the push's title and body must both appear in
        // it.
        string log = Output(() => Run("push Hello Welcome back"));
        Assert.Contains("Message Title : Hello", log);
        Assert.Contains("Message Body : Welcome back", log);

        // Leaving the menu and coming back must not set up push a second time.
        log = Output(() =>
        {
            Run("call MainPanel.GoToFriends");
            Assert.True(Until(() => Scene == Constants.FRIEND_REQUEST_SCENE));
            Run("key Escape");
            Assert.True(Until(() => Scene == Constants.MENU_SCENE));
        });
        Assert.DoesNotContain("Initializing FireBase", log);
    }

    [Fact]
    public void MenuShowsTheFallbackAdWhichOpensTheFacebookPage()
    {
        SignIn("Eve");
        Assert.True(Until(() => Active("DisplayAds/Fallback Ad")));
        // Tapping the fallback ad has to log an OpenURL call for the studio page.
        string log = Output(() => Run("tap DisplayAds/Fallback Ad"));
        Assert.Contains("OpenURL https://www.facebook.com/examplegamesstudio/", log);
    }

    [Fact]
    public void LeaderBoardListsPlayersHighestRatingFirst()
    {
        string[] players = { SignIn("Fay"), SignIn("Gus"), SignIn("Hal") };
        // Ratings are paired by index with the players, so the expected order is the second, the
        // third and then the first player.
        double[] ratings = { 1300, 1500, 1400 };
        ServerCommunication server = new ServerCommunication();
        for (int i = 0; i < players.Length; i++)
        {
            JSONObject rating = new JSONObject();
            rating.AddString("usid", players[i]);
            rating.AddDouble("rating", ratings[i]);
            // Each update sends only the usid and the new rating as a JSON object.
            Await(server.UpdateUserDetails(rating.ToJsonObjectString(), Constants.GAME_SCENE));
        }
        LeaderBoard board = null;
        server.SetLeaderBoardCallBack(result => board = result);
        Await(server.GetLeaderBoardData(players[0]));
        Assert.NotNull(board);

        // The board can hold other players as well, so it is filtered to these three; Where keeps
        // the board's order, which must be 1500, 1400, 1300.
        Assert.Equal(new[] { players[1], players[2], players[0] }, board.adoopemessage.Select(c => c.usid).Where(players.Contains));
        // The whole board has to be sorted by rating, highest first.
        Assert.Equal(board.adoopemessage.Select(c => c.rating).OrderByDescending(r => r), board.adoopemessage.Select(c => c.rating));
    }
}
