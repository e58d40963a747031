// Stands in for the game's REST and websocket servers: the REST side (customers, games, leaderboard,
// friends, app version), answered as src/ServerCommunication.cs and the screens read it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    /// <summary>
    /// Answers each HTTP request from customers, games and friend records kept only in this
    /// object's dictionary and lists, so nothing survives the process. Handle reads the body,
    /// splits the path and calls Route while holding the server's lock. Route picks a handler from
    /// the method, the resource segment after /hc/v1 and the count of extra segments, and gives 404
    /// for anything else. A body that fails to parse as JSON becomes a 400 reply and any other
    /// exception a 500; the reply is written after the lock is released.
    /// </summary>
    internal class RestApi
    {
        // ServerCommunication compares the create and update replies with Equals and looks for the
        // delete reply with Contains, in these spellings.
        private const string Created = "Record created Successfully";
        private const string Updated = "Record Updated Successfully";
        private const string Deleted = "Record Deleted Succesfully";

        // A fresh profile starts at 1200 (UserDetails in src/DataModels.cs).
        private const double NewPlayerRating = 1200;

        // Fields a new customer does not take from the posted body.
        private static readonly string[] ServerKept =
        {
            "usid", "rating", "total_games_won_as_black", "total_games_lost_as_black", "total_games_won_as_white",
            "total_games_lost_as_white", "total_games_as_black", "total_games_as_white", "is_deleted", "last_seen",
            "create_datetime", "last_modified_datetime"
        };

        private static readonly JsonSerializerSettings Lenient = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        private readonly GameServer server;
        private readonly Dictionary<string, Customer> customers = new Dictionary<string, Customer>();
        private readonly List<GameRecord> games = new List<GameRecord>();
        private readonly List<FriendRecord> friends = new List<FriendRecord>();

        public RestApi(GameServer server)
        {
            this.server = server;
        }

        private class Reply
        {
            public int Status = 200;
            public string Body;
            public string Type = "text/plain";
        }

        private static Reply Text(string body, int status = 200)
        {
            return new Reply { Status = status, Body = body };
        }

        private static Reply Json(object value)
        {
            return new Reply { Body = value as string ?? JsonConvert.SerializeObject(value), Type = "application/json" };
        }

        /// <summary>
        /// The caller holds the server's lock.
        /// </summary>
        internal Customer FindCustomer(string usid)
        {
            return usid != null && customers.TryGetValue(usid, out Customer customer) ? customer : null;
        }

        public void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            Reply reply;
            try
            {
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                server.Report("REST " + request.HttpMethod + " " + request.Url.PathAndQuery + " " + GameServer.Short(body));
                // Empty segments are dropped.
                string[] path = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(Uri.UnescapeDataString).ToArray();
                lock (server.Gate)
                {
                    reply = Route(request.HttpMethod.ToUpperInvariant(), path, request.QueryString, body);
                }
            }
            catch (JsonException e)
            {
                reply = Text("Bad request body: " + e.Message, 400);
            }
            catch (Exception e)
            {
                reply = Text("Server error: " + e.Message, 500);
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Body);
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.Type + "; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        private Reply Route(string method, string[] path, NameValueCollection query, string body)
        {
            bool get = method == "GET", post = method == "POST";
            if (get && path.Length == 0)
            {
                return Text("OK");
            }
            if (get && path.Length == 1 && path[0] == "appname")
            {
                return AppVersion(query["appName"], query["Os"]);
            }
            if (path.Length < 3 || path[0] != "hc" || path[1] != "v1")
            {
                return Text("Not found", 404);
            }
            string arg = path.Length > 3 ? path[3] : null;
            int extra = path.Length - 3;
            switch (path[2])
            {
                case "customer" when post && extra == 0:
                    Customer created = new Customer();
                    Apply(created, ParseObject(body), ServerKept);
                    created.usid = Guid.NewGuid().ToString();
                    created.rating = NewPlayerRating;
                    created.create_datetime = created.last_seen = created.last_modified_datetime = Clock.Now();
                    customers[created.usid] = created;
                    return Json(created);
                case "customer" when post && extra == 1 && arg == "up":
                    // Only the keys present are set.
                    JObject fields = ParseObject(body);
                    Customer changed = FindCustomer((string)fields["usid"]);
                    if (changed == null)
                    {
                        return Text("{}", 404);
                    }
                    changed.last_modified_datetime = Clock.Now();
                    Apply(changed, fields, new[] { "usid" });
                    return Json(changed);
                case "customer" when get && extra == 1:
                    Customer customer = FindCustomer(arg);
                    return customer != null ? Json(customer) : Text("{}", 404);
                case "regcheck" when get && extra == 1:
                    return Text(customers.Values.Any(c => !c.is_deleted && c.login_identifier == arg) ? "1" : "0");
                case "game" when post && extra == 0:
                    GameRecord game = JsonConvert.DeserializeObject<GameRecord>(body, Lenient);
                    if (string.IsNullOrEmpty(game?.black_customer_usid) || string.IsNullOrEmpty(game.white_customer_usid))
                    {
                        return Text("Both players' usids are needed", 400);
                    }
                    game.Seq = games.Count + 1;
                    games.Add(game);
                    return Text(Created);
                case "game" when get && extra == 0:
                    return Json(History(query["customerID"]));
                case "leaderboard" when get && extra <= 1:
                    return Json(LeaderBoard());
                case "friend" when post && extra == 0:
                    return CreateFriendRequest(body);
                case "friend" when post && extra == 1 && arg == "up":
                    JObject update = ParseObject(body);
                    FriendRecord record = friends.FirstOrDefault(f => f.Joins((string)update["req_usid"], (string)update["acc_usid"]));
                    if (record == null)
                    {
                        return Text("Record not found", 404);
                    }
                    record.status = update["status"]?.ToObject<int>() ?? 1;
                    record.last_modified_datetime = Clock.Now();
                    return Text(Updated);
                case "friend" when get && extra == 1 && arg == "delete":
                    int removed = friends.RemoveAll(f => f.Joins(query["ID1"], query["ID2"]));
                    return removed > 0 ? Text(Deleted) : Text("Record not found", 404);
                case "friend" when get && extra == 0:
                    return Json(FriendList(query["customerID"]));
                case "friend" when get && extra == 2 && arg == "acc":
                    return Json(PendingRequests(path[4]));
                case "friend" when get && extra == 1 && arg == "exclusive":
                    return Text("[" + FriendStatus(query["ID1"], query["ID2"]) + "]");
            }
            return Text("Not found", 404);
        }

        private static JObject ParseObject(string body)
        {
            return JsonConvert.DeserializeObject(body) as JObject ?? throw new JsonSerializationException("a JSON object was expected");
        }

        /// <summary>
        /// Sets the customer fields named by the keys present, leaving every other field as it was.
        /// </summary>
        private static void Apply(Customer customer, JObject fields, string[] skip)
        {
            foreach (JProperty property in fields.Properties().Where(p => !skip.Contains(p.Name) && p.Value.Type != JTokenType.Null))
            {
                FieldInfo field = typeof(Customer).GetField(property.Name);
                field?.SetValue(customer, property.Value.ToObject(field.FieldType));
            }
        }

        /// <summary>
        /// A player's games as History, newest first: names, photos and countries are the players'
        /// current ones where the server knows them, the ratings those the game ended with.
        /// </summary>
        private IEnumerable<object> History(string usid)
        {
            return games.Where(g => g.black_customer_usid == usid || g.white_customer_usid == usid)
                .OrderByDescending(g => g.Seq)
                .Select(g =>
                {
                    Customer black = FindCustomer(g.black_customer_usid), white = FindCustomer(g.white_customer_usid);
                    return new
                    {
                        g.black_customer_usid, g.white_customer_usid,
                        wname = white?.customer_first_name ?? g.wname, bname = black?.customer_first_name ?? g.bname,
                        g.result, g.black_elo_post, g.white_elo_post, g.moves,
                        wphoto = white?.profile_picture_url ?? g.wphoto, bphoto = black?.profile_picture_url ?? g.bphoto,
                        wcountry = white?.country ?? g.wcountry, bcountry = black?.country ?? g.bcountry,
                        g.win_method
                    };
                }).ToList();
        }

        /// <summary>
        /// All players as Content, highest rating first; global_rating is the place in that order.
        /// </summary>
        private IEnumerable<object> LeaderBoard()
        {
            return customers.Values.Where(c => !c.is_deleted)
                .OrderByDescending(c => c.rating).ThenBy(c => c.create_datetime, StringComparer.Ordinal)
                .Select((c, i) => new
                {
                    c.usid, c.customer_first_name, c.country, c.profile_picture_url, c.gender, c.rating,
                    global_rating = i + 1,
                    c.total_games_won_as_black, c.total_games_lost_as_black, c.total_games_won_as_white,
                    c.total_games_lost_as_white, c.total_games_as_black, c.total_games_as_white,
                    c.last_seen, c.create_datetime, c.last_modified_datetime
                }).ToList();
        }

        private Reply CreateFriendRequest(string body)
        {
            FriendRecord record = JsonConvert.DeserializeObject<FriendRecord>(body, Lenient);
            if (string.IsNullOrEmpty(record?.req_usid) || string.IsNullOrEmpty(record.acc_usid) || record.req_usid == record.acc_usid)
            {
                return Text("Two different usids are needed", 400);
            }
            if (friends.Any(f => f.Joins(record.req_usid, record.acc_usid)))
            {
                return Text("Record already exists", 409);
            }
            record.status = record.status == 1 ? 1 : 0;
            record.create_datetime = record.last_modified_datetime = Clock.Now();
            friends.Add(record);
            return Text(Created);
        }

        /// <summary>
        /// The codes UserProfile.FriendStatusCallBack reads: 0 when ID1's request to ID2 is pending, 3
        /// when ID2's request to ID1 is, 1 for friends, 100 for no record.
        /// </summary>
        private int FriendStatus(string id1, string id2)
        {
            FriendRecord record = friends.FirstOrDefault(f => f.Joins(id1, id2));
            return record == null ? 100 : record.status == 1 ? 1 : record.req_usid == id1 ? 0 : 3;
        }

        /// <summary>
        /// The player's friends as FriendsContent: the other player, and the record's dates.
        /// </summary>
        private IEnumerable<object> FriendList(string usid)
        {
            return friends.Where(f => f.status == 1 && (f.req_usid == usid || f.acc_usid == usid))
                .Select(f =>
                {
                    bool mine = f.req_usid == usid;
                    Customer other = FindCustomer(mine ? f.acc_usid : f.req_usid);
                    return new
                    {
                        usid = mine ? f.acc_usid : f.req_usid,
                        name = other?.customer_first_name ?? (mine ? f.acc_name : f.req_name),
                        country = other?.country ?? (mine ? f.acc_country : f.req_country),
                        photo = other?.profile_picture_url ?? (mine ? f.acc_photo : f.req_photo),
                        f.create_datetime, f.last_modified_datetime
                    };
                }).ToList();
        }

        /// <summary>
        /// The requests waiting for the player as RequestsContent.
        /// </summary>
        private IEnumerable<object> PendingRequests(string usid)
        {
            return friends.Where(f => f.status == 0 && f.acc_usid == usid)
                .Select(f =>
                {
                    Customer requester = FindCustomer(f.req_usid);
                    return new
                    {
                        f.req_usid,
                        req_name = requester?.customer_first_name ?? f.req_name,
                        req_country = requester?.country ?? f.req_country,
                        req_photo = requester?.profile_picture_url ?? f.req_photo,
                        f.create_datetime
                    };
                }).ToList();
        }

        /// <summary>
        /// The record of appversion.json (beside the server's assembly) for this app and OS; "{}" when
        /// there is none, which the client takes as no data.
        /// </summary>
        private static Reply AppVersion(string appName, string os)
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(RestApi).Assembly.Location) ?? ".", "appversion.json");
            JArray records = File.Exists(file)
                ? JArray.Parse(File.ReadAllText(file), new JsonLoadSettings { CommentHandling = CommentHandling.Ignore })
                : new JArray();
            JToken match = records.FirstOrDefault(r =>
                string.Equals((string)r["app_name"], appName, StringComparison.OrdinalIgnoreCase)
                && string.Equals((string)r["os"], os, StringComparison.OrdinalIgnoreCase));
            return Json(match?.ToString(Formatting.None) ?? "{}");
        }
    }
}
