using System;
using UnityEngine;
using WebSocketSharp;

/// <summary>
/// This is the class to handle all socket events and messages.
/// </summary>
public class DalledorSocket
{
    /// <summary>
    /// Wire event names. Sent and received names differ for the same action, for example "gback"
    /// out and "gbackg" in, so handlers must match the received name.
    /// </summary>
    public const string GAME_REGISTER_EVENT = "register";
    public const string GAME_SEARCH_EVENT = "search";
    public const string GAME_START_EVENT = "gstart";
    public const string GAME_MOVE_EVENT = "move";
    public const string GAME_LEFT_EVENT = "left";
    public const string GAME_BACKGROUND_SEND_EVENT = "gback";
    public const string GAME_BACKGROUND_RECV_EVENT = "gbackg";
    public const string GAME_FOREGROUND_SEND_EVENT = "gfore";
    public const string GAME_FOREGROUND_RECV_EVENT = "gforeg";
    public const string GAME_RECONNECT_SEND_EVENT = "reconnect";
    public const string GAME_RECONNECT_RECV_EVENT = "rejoin";
    public const string GAME_OVER_FINAL_EVENT = "gover";
    public const string GAME_OVER_SEND_EVENT = "goverinit";
    public const string GAME_OVER_RECV_EVENT = "goverint";
    public const string GAME_DUMMY_EVENT = "dummy";
    public const string GAME_ERROR = "error";

    /// <summary>
    /// call backs for all the socket event handling.
    /// </summary>
    public SearchResult searchResult;

    public GameStart gameStart;
    public GameOver gameOver;
    public PlayerMove move;
    public UserLeft left;
    public GameBackGround backGround;
    public GameForeGround foreGround;
    public ReconnectCallback reconnectCallback;
    public ErrorCallback errorCallback;

    /// <summary>
    /// Server error code, compared against the body of an "error" event.
    /// </summary>
    const string ERR_USER_NOT_FOUND = "HC1001";

    /// <summary>
    /// This works as a constructor and initialize the handlers
    /// too.
    /// </summary>
    public DalledorSocket()
    {
        // Connect is websocket-sharp's blocking call, so constructing this object waits on the
        // connection attempt.
        string uri = "ws://" + (GlobalData.IS_PRODUCTION ? "prod.game-server.example" : "dev.game-server.example") + ":8082/ws";
        WebSocket = new WebSocket(GlobalData.ServerAddress(uri));
        // Handlers are attached before Connect so that the open event is not missed.
        WebSocket.OnOpen += OnOpenHandler;
        WebSocket.OnMessage += OnMessageHandler;
        WebSocket.OnClose += OnCloseHandler;
        WebSocket.OnError += OnErrorHandler;
        WebSocket.Connect();
    }

    /// <summary>
    /// Information about a web socket connection.
    /// </summary>
    /// <value>The web socket.</value>
    public WebSocket WebSocket { get; private set; }


    /// <summary>
    /// Each setter replaces the previous callback, so there is one listener per event.
    /// </summary>
    public void SetSearchResultCallBack(SearchResult callback)
    {
        searchResult = callback;
    }

    public void SetGameStartCallBack(GameStart callback)
    {
        gameStart = callback;
    }

    public void SetGameOverCallBack(GameOver callback)
    {
        gameOver = callback;
    }

    public void SetPlayerMoveCallBack(PlayerMove callback)
    {
        move = callback;
    }

    public void SetUserLeftCallBack(UserLeft callback)
    {
        left = callback;
    }

    public void SetGameBackGroundCallBack(GameBackGround callback)
    {
        backGround = callback;
    }

    public void SetGameForeGroundCallBack(GameForeGround callback)
    {
        foreGround = callback;
    }

    public void SetReconnectCallback(ReconnectCallback callback)
    {
        reconnectCallback = callback;
    }
    public void SetErrorCallBack(ErrorCallback callback)
    {
        errorCallback = callback;
    }

    /// <summary>
    /// Called when a web socket connection is established.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">E.</param>
    public void OnOpenHandler(object sender, EventArgs e)
    {
        Debug.Log("Connecting Established!!!");
    }

    /// <summary>
    /// On Message Handler, this method will be called when any message is received from the server.
    /// Each and every socket event handling will be implemented from here.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">E.</param>
    public void OnMessageHandler(object sender, MessageEventArgs e)
    {
        // websocket-sharp raises this outside Unity's main thread, so every callback below runs
        // there too.
        Util.ShowLogs("OnMessageHandler DATA : " + e.Data);
        string[] splittedResponse;
        // One frame may carry several JSON messages separated by newlines. They are parsed and
        // dispatched in order.
        if (e.Data.Contains("\n"))
            splittedResponse = e.Data.Split('\n');
        else
            splittedResponse = new string[] { e.Data };

        foreach (string item in splittedResponse)
        {
            SocketMessage socketMessage = JsonUtility.FromJson<SocketMessage>(item);
            // A callback must be set before its event arrives, because Invoke on an unset delegate
            // throws NullReferenceException. Unmatched names, including "dummy", are ignored.
            switch (socketMessage.e)
            {
                case GAME_SEARCH_EVENT:
                    searchResult.Invoke(socketMessage.m);
                    break;

                case GAME_START_EVENT:
                    gameStart.Invoke(socketMessage.m);
                    break;

                // "gover" is only logged. The gameOver callback is reached through "goverint".
                case GAME_OVER_FINAL_EVENT:
                    Debug.LogError("Game Over Event Called");
                    break;

                case GAME_MOVE_EVENT:
                    // Move events with a null or empty body are dropped rather than passed on.
                    if (socketMessage.m != null && !socketMessage.m.Equals(string.Empty))
                    {
                        move.Invoke(socketMessage.m);
                    }
                    break;

                case GAME_LEFT_EVENT:
                    left.Invoke(socketMessage.m);
                    break;

                case GAME_OVER_RECV_EVENT:
                    gameOver.Invoke(socketMessage.m);
                    break;

                case GAME_BACKGROUND_RECV_EVENT:
                    backGround.Invoke(socketMessage.m);
                    break;

                case GAME_FOREGROUND_RECV_EVENT:
                    foreGround.Invoke(socketMessage.m);
                    break;

                case GAME_RECONNECT_RECV_EVENT:
                    reconnectCallback.Invoke(socketMessage.m);
                    break;

                case GAME_ERROR:
                    // Only HC1001 reaches errorCallback. Other error codes are ignored.
                    switch(socketMessage.m)
                    {
                        case ERR_USER_NOT_FOUND:
                            errorCallback();
                            break;
                    }
                    break;

                default:
                    break;
            }
        }
    }

    public delegate void ErrorCallback();
    


    /// <summary>
    /// Called when error occurs in web socket connection.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">E.</param>
    public void OnErrorHandler(object sender, WebSocketSharp.ErrorEventArgs e)
    {
        Debug.LogError("Connection Error : " + e.Message);
    }

    /// <summary>
    /// Called when the web socket connection closed.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">E.</param>
    public void OnCloseHandler(object sender, CloseEventArgs e)
    {
        // Set on every close, including a close started by CloseSocketConnection.
        GameSettings.IsSockectDisconnect = true;
        Debug.Log("Connection Disconnected!!!");
    }

    /// <summary>
    /// Closes the socket connection.
    /// </summary>
    public void CloseSocketConnection()
    {
        Debug.Log("Connection Closed!!!");
        WebSocket.Close(WebSocketSharp.CloseStatusCode.Normal);
        // WebSocket is null afterwards, so sending through this instance throws. SocketFactory
        // also discards the instance.
        WebSocket = null;
    }

    /// <summary>
    /// Delegate methods primarily calling the specific implemented class
    /// </summary>
    public delegate void SearchResult(string response);

    public delegate void GameStart(string response);

    public delegate void GameOver(string response);

    public delegate void PlayerMove(string response);

    public delegate void UserLeft(string response);

    public delegate void GameBackGround(string response);

    public delegate void GameForeGround(string response);

    public delegate void ReconnectCallback(string response); 
}
