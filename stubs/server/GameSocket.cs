// Stands in for the game's REST and websocket servers: the websocket side, where players register,
// search for an opponent and play in a room (src/DalledorSocket.cs, SearchForPlayer.cs, GameSettings.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace GameServerStandIn
{
    /// <summary>
    /// One connection at /ws. Its fields are read and written under the server's lock.
    /// </summary>
    internal class GameConnection : WebSocketBehavior
    {
        internal GameServer Server;
        internal PlayerInfo Player;
        internal string Usid;
        internal string TimeType;
        internal Room Room;
        internal bool Gone;

        internal string Tag => ID.Substring(0, Math.Min(8, ID.Length));

        protected override void OnOpen()
        {
            Server.Lobby.Opened(this);
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            // The client sends binary frames of UTF-8 JSON.
            Server.Lobby.Received(this, e.IsBinary ? Encoding.UTF8.GetString(e.RawData) : e.Data);
        }

        protected override void OnClose(CloseEventArgs e)
        {
            Server.Lobby.Closed(this);
        }

        internal void Deliver(string frame)
        {
            try
            {
                if (State == WebSocketState.Open)
                {
                    Send(frame);
                }
            }
            catch (Exception)
            {
                // The connection is going; its close is handled on its own.
            }
        }

        /// <summary>
        /// Resets the TCP connection under the websocket, with no closing handshake, as a lost network
        /// would; where that cannot be reached, closes it plainly.
        /// </summary>
        internal void Cut()
        {
            FieldInfo field = Context.GetType().GetField("_tcpClient", BindingFlags.NonPublic | BindingFlags.Instance);
            if (field?.GetValue(Context) is TcpClient tcp)
            {
                tcp.Client.LingerState = new LingerOption(true, 0);
                tcp.Close();
            }
            else
            {
                Context.WebSocket.Close();
            }
        }
    }

    /// <summary>
    /// A game: for each of its two usids, the connection that now speaks for it.
    /// </summary>
    internal class Room
    {
        public string Rid = Guid.NewGuid().ToString();
        public readonly Dictionary<string, GameConnection> Seats = new Dictionary<string, GameConnection>();

        // Set once goverinit has passed: the game is decided, and a closing player no longer "left".
        public bool Over;

        public IEnumerable<GameConnection> Present => Seats.Values.Where(s => !s.Gone);
    }

    internal class Lobby
    {
        // What the client sends in a game, and what both players get back with the same body.
        private static readonly Dictionary<string, string> Relayed = new Dictionary<string, string>
        {
            { "move", "move" }, { "goverinit", "goverint" }, { "gback", "gbackg" }, { "gfore", "gforeg" }
        };

        private readonly GameServer server;
        private readonly HashSet<GameConnection> open = new HashSet<GameConnection>();
        private readonly List<GameConnection> waiting = new List<GameConnection>();
        private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

        public Lobby(GameServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Messages gathered under the lock and sent after it, as text frames {"e": event, "m": body}.
        /// </summary>
        private class Outbox : List<KeyValuePair<GameConnection, string>>
        {
            public void Add(GameConnection to, string e, string m)
            {
                Add(new KeyValuePair<GameConnection, string>(to, new JObject { ["e"] = e, ["m"] = m }.ToString(Formatting.None)));
            }

            public void Flush()
            {
                ForEach(item => item.Key.Deliver(item.Value));
            }
        }

        internal void Opened(GameConnection connection)
        {
            lock (server.Gate)
            {
                open.Add(connection);
            }
        }

        internal void Received(GameConnection connection, string text)
        {
            JObject message = Read<JObject>(text);
            JToken body = message?["m"];
            string e = (string)message?["e"];
            string m = body == null || body.Type == JTokenType.Null ? "" : body.Type == JTokenType.String ? (string)body : body.ToString(Formatting.None);
            server.Report("WS " + connection.Tag + " " + (message == null ? "unreadable " + GameServer.Short(text) : e + " " + GameServer.Short(m)));
            Outbox outbox = new Outbox();
            lock (server.Gate)
            {
                switch (e)
                {
                    case "register":
                        PlayerInfo player = Read<PlayerInfo>(m);
                        if (!string.IsNullOrEmpty(player?.usid))
                        {
                            connection.Player = player;
                            connection.Usid = player.usid;
                        }
                        break;
                    case "search":
                        Search(connection, Read<JObject>(m), outbox);
                        break;
                    case "reconnect":
                        Reconnect(connection, Read<JObject>(m), outbox);
                        break;
                    case "gover":
                        // The client may send it twice, the second time with a body that is no JSON.
                        EndRoom(connection.Room);
                        break;
                    case "move":
                    case "goverinit":
                    case "gback":
                    case "gfore":
                        if (connection.Room != null)
                        {
                            connection.Room.Over |= e == "goverinit";
                            connection.Room.Present.ToList().ForEach(seat => outbox.Add(seat, Relayed[e], m));
                        }
                        break;
                }
            }
            outbox.Flush();
        }

        private static T Read<T>(string json) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A registered player waits, once however often it searches, for a second searcher with the
        /// same timeType; then both get gstart, the first searcher playing black.
        /// </summary>
        private void Search(GameConnection connection, JObject body, Outbox outbox)
        {
            if (connection.Player == null)
            {
                outbox.Add(connection, "error", "HC1001");
                return;
            }
            if (waiting.Contains(connection) || (connection.Room != null && !connection.Room.Over))
            {
                return;
            }
            waiting.RemoveAll(w => w.Usid == connection.Usid);
            string timeType = (string)body?["timeType"] ?? "";
            GameConnection first = waiting.FirstOrDefault(w => w.TimeType == timeType);
            if (first == null)
            {
                connection.TimeType = timeType;
                waiting.Add(connection);
                return;
            }
            waiting.Remove(first);
            Room room = new Room();
            room.Seats[first.Usid] = first;
            room.Seats[connection.Usid] = connection;
            first.Room = connection.Room = rooms[room.Rid] = room;
            JObject start = new JObject { ["rid"] = room.Rid };
            Describe(start, "w", connection.Player);
            Describe(start, "b", first.Player);
            outbox.Add(first, "gstart", start.ToString(Formatting.None));
            outbox.Add(connection, "gstart", start.ToString(Formatting.None));
        }

        /// <summary>
        /// Writes one side of the gstart body (the client's GameStart): "b" for black, "w" for white.
        /// </summary>
        private void Describe(JObject start, string side, PlayerInfo player)
        {
            start[side + "USID"] = player.usid;
            start[side + "Rating"] = player.rating;
            start[side + "ProfPic"] = player.profile_picture_url;
            start[side + "FName"] = player.customer_first_name;
            start[side + "Country"] = player.country;
            start[side + "Gender"] = server.Rest.FindCustomer(player.usid)?.gender ?? "N.A";
            start[side + "Create"] = player.create_datetime;
            start[side + "TotWAsBlack"] = player.total_games_won_as_black;
            start[side + "TotLAsBlack"] = player.total_games_lost_as_black;
            start[side + "TotWAsWhite"] = player.total_games_won_as_white;
            start[side + "TotLAsWhite"] = player.total_games_lost_as_white;
            start[side + "TotAsBlack"] = player.total_games_as_black;
            start[side + "TotAsWhite"] = player.total_games_as_white;
        }

        /// <summary>
        /// Binds this connection to the room in place of the player's old one, and tells both players.
        /// </summary>
        private void Reconnect(GameConnection connection, JObject body, Outbox outbox)
        {
            string rid = (string)body?["rid"], usid = (string)body?["usid"];
            if (rid == null || usid == null || !rooms.TryGetValue(rid, out Room room) || !room.Seats.TryGetValue(usid, out GameConnection old))
            {
                server.Report("WS " + connection.Tag + " reconnect to no running game of " + usid);
                return;
            }
            if (old != connection)
            {
                old.Room = null;
                connection.Player = connection.Player ?? old.Player;
            }
            waiting.Remove(connection);
            connection.Usid = usid;
            connection.Room = room;
            room.Seats[usid] = connection;
            room.Present.ToList().ForEach(seat => outbox.Add(seat, "rejoin", usid));
        }

        private void EndRoom(Room room)
        {
            if (room != null)
            {
                rooms.Remove(room.Rid);
                room.Seats.Values.Where(s => s.Room == room).ToList().ForEach(seat => seat.Room = null);
            }
        }

        internal void Closed(GameConnection connection)
        {
            Outbox outbox = new Outbox();
            lock (server.Gate)
            {
                if (connection.Gone)
                {
                    return;
                }
                connection.Gone = true;
                open.Remove(connection);
                waiting.Remove(connection);
                if (connection.Room != null && !connection.Room.Over)
                {
                    connection.Room.Present.ToList().ForEach(seat => outbox.Add(seat, "left", connection.Usid));
                }
            }
            server.Report("WS " + connection.Tag + " closed (" + connection.Usid + ")");
            outbox.Flush();
        }

        internal int Drop(string usid)
        {
            List<GameConnection> cut;
            lock (server.Gate)
            {
                cut = open.Where(c => c.Usid == usid).ToList();
            }
            foreach (GameConnection connection in cut)
            {
                try
                {
                    connection.Cut();
                }
                catch (Exception)
                {
                    // Already gone.
                }
                Closed(connection);
            }
            return cut.Count;
        }
    }
}
