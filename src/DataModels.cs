/*
 * Plain data classes that Unity's JsonUtility maps to and from JSON. Each is marked
 * [System.Serializable] and has public fields whose names are the JSON keys, so renaming a field
 * changes which key it reads or writes. Address down to NorthEast and SouthWest nest into one
 * response tree. Classes holding only an array field wrap list responses, because JsonUtility
 * cannot read a top-level JSON array. Register and UserDetails fill themselves in their
 * constructors; Register does it by copying from the user details that Util returns.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Root of the nested tree: a list of results plus a status string. Every lat and lng further down
/// is typed as a string, so callers must parse it before doing arithmetic with it.
/// </summary>
[System.Serializable]
public class Address
{
    public List<Results> results;
    public string status;
}

[System.Serializable]
public class Results
{
    public List<AddressComponent> address_components;
    public string formatted_address;
    public Geometry geometry;
    public string place_id;
    public List<string> types;
}

[System.Serializable]
public class AddressComponent
{
    public string long_name;
    public string short_name;
    public List<string> types;
}
/// <summary>
/// Bounds and ViewPort have the same shape, each pairing a NorthEast and a SouthWest corner.
/// </summary>
[System.Serializable]
public class Geometry
{
    /// <summary>
    /// Resolves to the Bounds class declared below, not UnityEngine.Bounds. A type in the global
    /// namespace takes precedence over one brought in by a using directive, so removing the class
    /// would silently switch this field to the engine type.
    /// </summary>
    public Bounds bounds;
    public Location location;
    public string location_type;
    public ViewPort viewport;
    public string place_id;
}

[System.Serializable]
public class Bounds
{
    public NorthEast northeast;
    public SouthWest southwest;
}

[System.Serializable]
public class Location
{
    public string lat;
    public string lng;
}

[System.Serializable]
public class ViewPort
{
    public NorthEast northeast;
    public SouthWest southwest;
}
/// <summary>
/// NorthEast and SouthWest are identical in shape but kept as separate types, so one cannot be
/// assigned where the other is expected.
/// </summary>
[System.Serializable]
public class NorthEast
{
    public string lat;
    public string lng;
}

[System.Serializable]
public class SouthWest
{
    public string lat;
    public string lng;
}
/// <summary>
/// A flat record of string settings. Even app_version is text, so comparing it with another version
/// needs parsing rather than string ordering.
/// </summary>
[System.Serializable]
public class AppVersionCheck
{
    public string video_id;
    public string app_name;
    public string os;
    public string app_version;
    public string invite_friends_msg;
    public string update_app_msg;
    public string admob_app_id;
    public string admob_320x50;
    public string admob_320x250;
    public string inmobi_account_id;
    public string inmobi_320x50;
    public string inmobi_320x250;
}

/// <summary>
/// Describes both sides of a request with mirrored req_ and acc_ fields; status is its only numeric
/// field.
/// </summary>
[System.Serializable]
public class FriendRequest
{
    public string req_usid;
    public string req_name;
    public string req_country;
    public string req_photo;
    public string acc_usid;
    public string acc_name;
    public string acc_country;
    public string acc_photo;
    public int status;

    /// <summary>
    /// Serializes the public fields, including nested serializable objects, with JsonUtility.ToJson
    /// without pretty-printing; the other ToJsonString methods here repeat this one-line pattern.
    /// </summary>
    public string ToJsonString()
    {
        return JsonUtility.ToJson(this);
    }

}

/// <summary>
/// Exists only so JsonUtility.FromJson can read a list. The incoming JSON must hold the array under
/// the key adoopemessage, or the field stays empty.
/// </summary>
[System.Serializable]
public class Friends
{
    public FriendsContent[] adoopemessage;
}

[System.Serializable]
public class FriendsContent
{
    public string usid;
    public string name;
    public string country;
    public string photo;
    public string create_datetime;
    public string last_modified_datetime;
    public string ToJsonString()
    {
        return JsonUtility.ToJson(this);
    }
}

/// <summary>
/// List wrapper with the same rule: the array must sit under adoopemessage.
/// </summary>
[System.Serializable]
public class GameHistory
{
    public History[] adoopemessage;
}

/// <summary>
/// One finished game as read back from a list. It carries only post-game ratings, stored as doubles
/// so fractional values survive.
/// </summary>
[System.Serializable]
public class History
{
    public string black_customer_usid;
    public string white_customer_usid;
    public string wname;
    public string bname;
    public string result;
    public double black_elo_post;
    public double white_elo_post;
    public string moves;
    public string wphoto;
    public string bphoto;
    public string wcountry;
    public string bcountry;
    public string win_method;
    public string ToJsonString()
    {
        return JsonUtility.ToJson(this);
    }
}

/// <summary>
/// Record of a finished game carrying both pre- and post-game ratings for each colour, plus start
/// and end timestamps kept as strings.
/// </summary>
[System.Serializable]
public class GameOverData
{
    public string black_customer_usid;
    public string white_customer_usid;
    public string result;
    public double black_elo_pre;
    public double white_elo_pre;
    public double black_elo_post;
    public double white_elo_post;
    public string moves;
    public string game_start_timestamp;
    public string game_end_timestamp;
    public string wphoto;
    public string bphoto;
    public string wcountry;
    public string bcountry;
    public string wname;
    public string bname;
    public string win_method;

    /// <summary>
    /// Sets every string field to empty and every rating to zero, so any field the caller never
    /// assigns holds those values instead of null.
    /// </summary>
    public GameOverData()
    {
        black_customer_usid = string.Empty;
        white_customer_usid = string.Empty;
        result = string.Empty;
        black_elo_pre = 0;
        white_elo_pre = 0;
        black_elo_post = 0;
        white_elo_post = 0;
        moves = string.Empty;
        game_start_timestamp = string.Empty;
        game_end_timestamp = string.Empty;
        wphoto = string.Empty;
        bphoto = string.Empty;
        wcountry = string.Empty;
        bcountry = string.Empty;
        wname = string.Empty;
        bname = string.Empty;
        win_method = string.Empty;

    }

    public string ToJsonString()
    {
        return JsonUtility.ToJson(this);
    }
}

/// <summary>
/// Carries two separate doubles, rating and calcRating, alongside turn, method and usid strings.
/// </summary>
[System.Serializable]
public class GameOverEvent
{
    public string turn;
    public string method;
    public string usid;
    public double rating;
    public double calcRating;

    public string ToJsonString()
    {
        return JsonUtility.ToJson(this);
    }
}

/// <summary>
/// The w-prefixed and b-prefixed blocks mirror each other field for field; any field added for one
/// side needs its twin on the other.
/// </summary>
[System.Serializable]
public class GameStart
{
    public string rid;
    public string wUSID;
    public double wRating;
    public string wProfPic;
    public string wFName;
    public string wCountry;
    public string wGender;
    public string wCreate;
    public int wTotWAsBlack;
    public int wTotLAsBlack;
    public int wTotWAsWhite;
    public int wTotLAsWhite;
    public int wTotAsBlack;
    public int wTotAsWhite;

    public string bUSID;
    public double bRating;
    public string bProfPic;
    public string bFName;
    public string bCountry;
    public string bGender;
    public string bCreate;
    public int bTotWAsBlack;
    public int bTotLAsBlack;
    public int bTotWAsWhite;
    public int bTotLAsWhite;
    public int bTotAsBlack;
    public int bTotAsWhite;

    public string ToJsonString()
    {
        return JsonUtility.ToJson(this);
    }
}

/// <summary>
/// List wrapper; JSON must nest the rows under adoopemessage.
/// </summary>
[System.Serializable]
public class LeaderBoard
{
    public Content[] adoopemessage;
}

/// <summary>
/// One leaderboard row. rating is a double while global_rating is an int, so the two cannot be
/// swapped without conversion.
/// </summary>
[System.Serializable]
public class Content
{
    public string usid;
    public string customer_first_name;
    public string country;
    public string profile_picture_url;
    public string gender;
    public double rating;
    public int global_rating;
    public int total_games_won_as_black;
    public int total_games_lost_as_black;
    public int total_games_won_as_white;
    public int total_games_lost_as_white;
    public int total_games_as_black;
    public int total_games_as_white;
    public string last_seen;
    public string create_datetime;
    public string last_modified_datetime;
    public string ToJsonString()
    {
        return JsonUtility.ToJson(this);
    }
}

/// <summary>
/// Has no ToJsonString, unlike most classes here. The four coordinates are ints and ti is a float.
/// </summary>
[System.Serializable]
public class Moves
{
    public int x1;
    public int y1;
    public int x2;
    public int y2;
    public float ti;
    public string tu;
    public string id;
}

[System.Serializable]
public class Register
{
    public string usid;
    public string customer_first_name;
    public string profile_picture_url;
    public string country;
    public double rating;
    public int total_games_won_as_black;
    public int total_games_lost_as_black;
    public int total_games_won_as_white;
    public int total_games_lost_as_white;
    public int total_games_as_black;
    public int total_games_as_white;
    public string create_datetime;
    public string version;

    
    /// <summary>
    /// Builds the payload entirely from the stored user details, copying each field by matching
    /// name.
    /// </summary>
    public Register()
    {
        // Called on every construction; if it returns null, the first field read throws a
        // NullReferenceException.
        UserDetailResponse userDetailResponse = Util.GetUserDetails();

        usid = userDetailResponse.usid;
        customer_first_name = userDetailResponse.customer_first_name;
        profile_picture_url = userDetailResponse.profile_picture_url;
        country = userDetailResponse.country;
        rating = userDetailResponse.rating;
        total_games_won_as_black = userDetailResponse.total_games_won_as_black;
        total_games_won_as_white = userDetailResponse.total_games_won_as_white;
        total_games_lost_as_black = userDetailResponse.total_games_lost_as_black;
        total_games_lost_as_white = userDetailResponse.total_games_lost_as_white;
        total_games_as_black = userDetailResponse.total_games_as_black;
        total_games_as_white = userDetailResponse.total_games_as_white;
        create_datetime = userDetailResponse.create_datetime;
        // version is not taken from the user details and is left empty here.
        version = string.Empty;
    }
    public string ToJsonString()
    {
        return JsonUtility.ToJson(this);
    }
}

/// <summary>
/// List wrapper; the array must arrive under adoopemessage.
/// </summary>
[System.Serializable]
public class Requests
{
    public RequestsContent[] adoopemessage;
}

[System.Serializable]
public class RequestsContent
{
    public string req_usid;
    public string req_name;
    public string req_country;
    public string req_photo;
    public string create_datetime;
    public string ToJsonString()
    {
        return JsonUtility.ToJson(this);
    }
}

/// <summary>
/// A superset of UserDetails that also carries usid, the game counters, is_deleted and timestamps,
/// so Register can be built from it.
/// </summary>
[System.Serializable]
public class UserDetailResponse
{
    public string usid;
    public string customer_first_name;
    public string customer_last_name;
    public string address;
    public int pincode;
    public string city;
    public string state;
    public string country;
    public string profile_picture_url;
    public string email;
    public string gender;
    public string login_type;
    public string login_identifier;
    public string device_token;
    public string app_version;
    public bool is_device_connected;
    public double rating;
    public int game_level;
    public int total_games_won_as_black;
    public int total_games_lost_as_black;
    public int total_games_won_as_white;
    public int total_games_lost_as_white;
    public int total_games_as_black;
    public int total_games_as_white;
    public bool is_deleted;
    public string last_seen;
    public string create_datetime;
    public string last_modified_datetime;
    public string ToJsonString()
    {
        return JsonUtility.ToJson(this);
    }
}

/// <summary>
/// Outgoing profile fields without usid or game counters.
/// </summary>
[System.Serializable]
public class UserDetails
{
    public string customer_first_name;
    public string customer_last_name;
    public string address;
    public int pincode;
    public string city;
    public string state;
    public string country;
    public string profile_picture_url;
    public string email;
    public string gender;
    public string login_type;
    public string login_identifier;
    public string device_token;
    public string app_version;
    public bool is_device_connected;
    public double rating;
    public int game_level;
    /// <summary>
    /// Fills every string field except login_type with the same fixed text, sets pincode to zero
    /// and is_device_connected to false, so an instance sent without further assignment carries
    /// these values rather than nulls.
    /// </summary>
    public UserDetails()
    {
        customer_first_name = "N.A";
        customer_last_name = "N.A";
        address = "N.A";
        pincode = 0;
        city = "N.A";
        state ="N.A";
        country = "N.A";
        profile_picture_url = "N.A";
        email = "N.A";
        gender = "N.A";
        login_type = "facebook";
        login_identifier = "N.A";
        device_token = "N.A";
        app_version = "N.A";
        is_device_connected = false;
        rating = 1200;
        game_level = 1;

    }

    public string ToJsonString()
    {
        return JsonUtility.ToJson(this);
    }
}
