// Stands in for the game's REST and websocket servers: starts both on one loopback address, holds the
// shared lock and the log, and lets a test (or the console) drop a player's connection.
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using WebSocketSharp.Server;

namespace GameServerStandIn
{
    public class GameServer
    {
        public const int RestPort = 80;
        public const int SocketPort = 8082;
        public const string SocketPath = "/ws";

        private readonly HttpListener listener = new HttpListener();
        private readonly WebSocketServer socketServer;
        private readonly Thread acceptThread;
        private volatile bool stopped;

        /// <summary>
        /// The one lock around all of the server's state, REST and socket alike.
        /// </summary>
        internal readonly object Gate = new object();

        internal RestApi Rest { get; }
        internal Lobby Lobby { get; }

        public string Host { get; }

        /// <summary>
        /// Where each request and socket message is reported; Console.WriteLine unless a test sets it.
        /// </summary>
        public Action<string> Log { get; set; } = Console.WriteLine;

        private GameServer(string host)
        {
            if (!IPAddress.TryParse(host, out IPAddress address) || !IPAddress.IsLoopback(address))
            {
                throw new ArgumentException("The server stand-in listens on a loopback address only, not " + host);
            }
            Host = host;
            Rest = new RestApi(this);
            Lobby = new Lobby(this);
            listener.Prefixes.Add("http://" + host + ":" + RestPort + "/");
            socketServer = CreateSocketServer(address);
            socketServer.ReuseAddress = true;
            socketServer.Log.Output = (data, file) => Report("WS log " + data.Level + ": " + Short(data.Message));
            socketServer.AddWebSocketService<GameConnection>(SocketPath, connection => connection.Server = this);
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "rest " + host };
        }

        /// <summary>
        /// websocket-sharp accepts no loopback address but 127.0.0.1 (it asks the host name's addresses
        /// for any other), so for another one such as 127.0.0.2 its listener is swapped for one bound
        /// there before it starts.
        /// </summary>
        private static WebSocketServer CreateSocketServer(IPAddress address)
        {
            WebSocketServer created = new WebSocketServer(IPAddress.Loopback, SocketPort);
            if (!address.Equals(IPAddress.Loopback))
            {
                const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
                typeof(WebSocketServer).GetField("_address", Private).SetValue(created, address);
                typeof(WebSocketServer).GetField("_hostname", Private).SetValue(created, address.ToString());
                typeof(WebSocketServer).GetField("_listener", Private).SetValue(created, new TcpListener(address, SocketPort));
            }
            return created;
        }

        /// <summary>
        /// Starts the REST server (http://host:80/) and the websocket server (ws://host:8082/ws) on the
        /// given loopback address, such as "127.0.0.1" or "127.0.0.2", each with empty data.
        /// </summary>
        public static GameServer Start(string host = "127.0.0.1")
        {
            GameServer server = new GameServer(host);
            server.listener.Start();
            try
            {
                server.socketServer.Start();
            }
            catch
            {
                server.listener.Close();
                throw;
            }
            server.acceptThread.Start();
            return server;
        }

        public void Stop()
        {
            if (!stopped)
            {
                stopped = true;
                listener.Close();
                socketServer.Stop();
            }
        }

        /// <summary>
        /// Cuts every open socket connection of a player as a lost network would, with no closing
        /// handshake. Returns how many were cut.
        /// </summary>
        public int Drop(string usid)
        {
            return Lobby.Drop(usid);
        }

        internal void Report(string line)
        {
            Log?.Invoke(line);
        }

        internal static string Short(string text, int max = 160)
        {
            text = (text ?? "").Replace('\n', ' ').Replace('\r', ' ');
            return text.Length <= max ? text : text.Substring(0, max) + "...";
        }

        private void AcceptLoop()
        {
            while (!stopped)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Rest.Handle(context));
                }
                catch (Exception)
                {
                    // Stop closes the listener, which ends the wait.
                }
            }
        }
    }
}
