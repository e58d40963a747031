/*
 * Provides static helpers shared across the game. They read and write player preferences,
 * including the current user's record as JSON. They also wrap array responses for JsonUtility,
 * compute the Elo rating change after a game and measure the screen. Other helpers check that the
 * game server is reachable, look up an installed Android package and log messages. SaveUserDetails
 * and GetUserDetails work as a pair over the same preference key.
 */
using InMobiAds.Api;
using InMobiAds.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class Util {

	private const string PLAY_STROE_URL = "https://play.google.com/store/apps/details?id=";

	private const string PROD_SERVER_IP = "203.0.113.10";
	private const string DEV_SERVER_IP = "203.0.113.20";

	public static void SavePreference(string key,string value){
		PlayerPrefs.SetString (key, value);
	}

	/// <summary>
	/// A missing key returns an empty string, not null.
	/// </summary>
	public static string GetPreference(string key){
		return PlayerPrefs.GetString (key, string.Empty);
	}

	public static void OpenPlayStore(){
		Application.OpenURL (PLAY_STROE_URL + Application.identifier);
	}

	public static void SaveUserDetails(UserDetailResponse userDetails){
		// The record and its usid are stored under separate keys, so GetPreference(USER_ID) works
		// without parsing the JSON.
		PlayerPrefs.SetString (Constants.USER_DETAIL_OBJECT,userDetails.ToJsonString ());
		PlayerPrefs.SetString (Constants.USER_ID,userDetails.usid);
	}

	/// <summary>
	/// In debug builds, this returns a fixed test profile and ignores what is saved. Otherwise it
	/// parses the saved JSON, or returns null when nothing was saved.
	/// </summary>
	public static UserDetailResponse GetUserDetails(){
		if (GlobalData.IS_DEBUG) {
			return new UserDetailResponse {
				usid = "00000000-0000-4000-8000-000000000001",
				customer_first_name = "Test",
				customer_last_name = "Player",
				address = "1 Example Road, Example District, Bengaluru, Karnataka 560029, India",
				pincode = 560029,
				city = "Bengaluru",
				state = "Karnataka",
				country = "India",
				profile_picture_url = "https://graph.facebook.com/1000000000000001/picture?type=large",
				email = "test.player@example.com",
				gender = "N.A",
				login_type = "facebook",
				login_identifier = "1000000000000001",
				device_token = "N.A",
				app_version = "1.2",
				is_device_connected = false,
				rating = 1200,
				game_level = 1,
				total_games_won_as_black = 1,
				total_games_lost_as_black = 1,
				total_games_won_as_white = 1,
				total_games_lost_as_white = 1,
				total_games_as_black = 2,
				total_games_as_white = 2,
				is_deleted = false,
				last_seen = "2018-07-30 04:05:04.950103+00",
				create_datetime = "2018-07-27 05:49:03.594088+00",
				last_modified_datetime = "2018-07-30 04:05:04.950104+00"
			};
		} else {

			string userData = PlayerPrefs.GetString (Constants.USER_DETAIL_OBJECT, null);
			return userData == null ? null : JsonUtility.FromJson<UserDetailResponse> (userData);
		}
	}

	/// <summary>
	/// Wraps a raw body as the only value of one key. An array body starting with "[" is inserted
	/// unquoted, so the result stays valid JSON that JsonUtility can parse.
	/// </summary>
	public static string GetDalledorMessage(string data){
		JSONObject json = new JSONObject ();
		json.AddString ("adoopemessage", data);
		return json.ToJsonObjectString ();
	}

	/// <summary>
	/// Returns the rating change for the player, not the new rating. Any player string other than
	/// the Black turn name counts as White.
	/// </summary>
	public static int CalculateEloRating(string player,bool win,double blackRating, double whiteRating){
		bool isBlack = player.Equals (GameSettings.Turn.Black.ToString ());
		double playerRating = isBlack ? blackRating : whiteRating;      
		double opponentRating = isBlack ? whiteRating : blackRating;

		// K is 10 above 2400, 30 below 1200 and 20 otherwise, so a player at exactly 1200 gets 20.
		int KFactor = playerRating > 2400d ? 10 : playerRating < 1200d ? 30 : 20;
		int scoreIndex = win ? 1 : 0;

		// For equal ratings, the expected score is 1/(1+10^0) = 0.5. A win then gives 20*(1-0.5) =
		// 10, and a loss gives -10.
		float expectedScore = 1 / (1 + Mathf.Pow (10, (float)(opponentRating - playerRating) / 400));

		// The int cast truncates toward zero, so 7.6 becomes 7 and -7.6 becomes -7.
		return (int)(KFactor * (scoreIndex - expectedScore));
	}

	/// <summary>
	/// For example, 1080x1920 pixels at 480 dpi is 2.25 by 4 inches, a diagonal of about 4.59
	/// inches. Unity reports Screen.dpi as 0 when it cannot read it, and then both sides are
	/// infinite.
	/// </summary>
	public static float GetDeviceDiagonalSizeInInches(){
		float screenWidth = Screen.width / Screen.dpi;
		float screenHeight = Screen.height / Screen.dpi;

		float diagonalInches = Mathf.Sqrt (Mathf.Pow (screenWidth, 2) + Mathf.Pow (screenHeight, 2));

		return diagonalInches;
	}

	/// <summary>
	/// Copies only the fields a Content entry shows, and sets global_rating to 0.
	/// </summary>
	public static Content ConvertUserDetailToContent(UserDetailResponse content){
		return new Content {
			usid = content.usid,
			customer_first_name = content.customer_first_name,
			country = content.country,
			profile_picture_url = content.profile_picture_url,
			gender = content.gender,
			rating = content.rating,
			global_rating = 0,
			total_games_won_as_black = content.total_games_won_as_black,
			total_games_lost_as_black = content.total_games_lost_as_black,
			total_games_won_as_white = content.total_games_won_as_white,
			total_games_lost_as_white = content.total_games_lost_as_white,
			total_games_as_black = content.total_games_as_black,
			total_games_as_white = content.total_games_as_white,
			last_seen = content.last_seen,
			create_datetime = content.create_datetime,
			last_modified_datetime = content.last_modified_datetime
		};
	}

	/// <summary>
	/// Requests the server address and reports true when the request finished without an error.
	/// </summary>
	public static IEnumerator IsInternetWorking(Action<bool> action){

		WWW www = new WWW (GlobalData.ServerAddress (GlobalData.IS_PRODUCTION ? PROD_SERVER_IP : DEV_SERVER_IP));

		yield return www;

		action (www.error == null);
		www.Dispose ();
	}

	public static bool IsEven(int n){
		// Testing the low bit also works for negative numbers, so -3 gives false and -4 gives
		// true.
		return ((n & 1) == 0);
	}


	/// <summary>
	/// This uses Android Java calls, so it only works on Android. It returns true at the first
	/// package whose name matches, and each package object is disposed as it is checked.
	/// </summary>
	public static bool CheckAppExistanceInAndroid(string package) {
		// Get the package manager from the current context represented by the class "com.unity3d.player.UnityPlayer"
		AndroidJavaClass jcUnityPlayer   = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject joCurrentActivity = jcUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

		AndroidJavaObject joPackager = joCurrentActivity.Call<AndroidJavaObject>("getPackageManager");
		AndroidJavaObject joApps = joPackager.Call<AndroidJavaObject>("getInstalledPackages", 0);

		// Get number of apps from the joApps object
		int nApps = joApps.Call<int>("size");

		for(int i = 0; i < nApps; i++){
			AndroidJavaObject joApp = joApps.Call<AndroidJavaObject>("get", i);
			string allPackages = joApp.Get<string>("packageName");
			joApp.Dispose ();
			if (allPackages.CompareTo(package) == 0){
				return true;
			}
		} return false;
	}

	public static void ShowLogs(string message){
		// Every message is logged at error level, so these messages appear as errors in the
		// console.
		Debug.LogError (message);
	}
}
