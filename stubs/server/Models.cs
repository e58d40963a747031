// Stands in for the game's REST and websocket servers: the records it keeps, with the client's field
// names (src/DataModels.cs), since the client's JsonUtility maps JSON keys to public fields.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace GameServerStandIn
{
    /// <summary>
    /// A stored player, answered as the client's UserDetailResponse. Text starts as "N.A", as in the
    /// client's UserDetails, so a key the client left out never comes back as null.
    /// </summary>
    public class Customer
    {
        public string usid;
        public string customer_first_name = "N.A", customer_last_name = "N.A", address = "N.A";
        public int pincode;
        public string city = "N.A", state = "N.A", country = "N.A", profile_picture_url = "N.A", email = "N.A";
        public string gender = "N.A", login_type = "facebook", login_identifier = "N.A", device_token = "N.A";
        public string app_version = "N.A";
        public bool is_device_connected;
        public double rating;
        public int game_level = 1;
        public int total_games_won_as_black, total_games_lost_as_black, total_games_won_as_white;
        public int total_games_lost_as_white, total_games_as_black, total_games_as_white;
        public bool is_deleted;
        public string last_seen, create_datetime, last_modified_datetime;
    }

    /// <summary>
    /// A finished game as the client posts it (GameOverData), and the order it arrived in.
    /// </summary>
    public class GameRecord
    {
        [JsonIgnore]
        public long Seq;
        public string black_customer_usid = "", white_customer_usid = "", result = "", moves = "";
        public double black_elo_pre, white_elo_pre, black_elo_post, white_elo_post;
        public string game_start_timestamp = "", game_end_timestamp = "", win_method = "";
        public string wphoto = "", bphoto = "", wcountry = "", bcountry = "", wname = "", bname = "";
    }

    /// <summary>
    /// One record for a pair of players, whichever way round: status 0 while the request is pending,
    /// 1 once they are friends.
    /// </summary>
    public class FriendRecord
    {
        public string req_usid, req_name = "N.A", req_country = "N.A", req_photo = "N.A";
        public string acc_usid, acc_name = "N.A", acc_country = "N.A", acc_photo = "N.A";
        public int status;
        public string create_datetime, last_modified_datetime;

        public bool Joins(string a, string b)
        {
            return (req_usid == a && acc_usid == b) || (req_usid == b && acc_usid == a);
        }
    }

    /// <summary>
    /// What a socket "register" carries (the client's Register).
    /// </summary>
    public class PlayerInfo
    {
        public string usid, customer_first_name = "N.A", profile_picture_url = "N.A", country = "N.A";
        public double rating;
        public int total_games_won_as_black, total_games_lost_as_black, total_games_won_as_white;
        public int total_games_lost_as_white, total_games_as_black, total_games_as_white;
        public string create_datetime, version;
    }

    public static class Clock
    {
        /// <summary>
        /// The date format the client splits on 'T', for example "2019-03-05T10:00:00".
        /// </summary>
        public static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
