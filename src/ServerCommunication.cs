/*
 * Connects the game to its backend over HTTP and to the Facebook Graph API. The constructor fixes
 * the endpoint URLs for production or development. Callers register one delegate per kind of
 * result. Each request method is an IEnumerator for a Unity coroutine to drive: it issues a WWW
 * request, waits for it, logs the body and hands a parsed object or a status code to the matching
 * delegate. Several responses are also saved to player preferences through Util. JSON array bodies
 * go through Util.GetDalledorMessage before JsonUtility parses them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class ServerCommunication {

	#region DATABASE RESPONSE FOR SUCCESS AND FAILURE
		/// <summary>
		/// These are exact response bodies. Friend creation and friend update match them with
		/// Equals, while deletion uses Contains after stripping quotes.
		/// </summary>
		private const string DB_CREATE_ENTRY_SUCCESS = "Record created Successfully";
		private const string DB_UPDATE_SUCCESS = "Record Updated Successfully";
		private const string DB_DELETE_SUCCESS = "Record Deleted Succesfully";

	#endregion

	#region CALL BACK DEFINATIONS
		/// <summary>
		/// Each delegate type carries one kind of result to whichever screen started the matching
		/// request.
		/// </summary>
		public delegate void FaceBookResultCallBack(UserDetails userDetails);
		public delegate void UserDetailsCallBack (Dictionary<string, object> userDetailObj);
		public delegate void UserDetailsResponseCallBack (UserDetailResponse response);
		public delegate void LeaderBoardCallBack (LeaderBoard leaderBoard);
		public delegate void GameHistoryCallBack (GameHistory gameHistory);
		public delegate void GetAppVersionCallBack (AppVersionCheck appVersionData);
		public delegate void GetFriendListCallBack (Friends friends);
		public delegate void GetFriendRequestListCallBack (Requests requests);
		public delegate void AcceptFriendRequestCallBack (int result);
		public delegate void RejectFriendRequestCallBack (int result);
		public delegate void GetFriendStatusCallBack (string result);
		public delegate void GetFriendRequestStatusCallBack (int result);
		public delegate void UserExistanceCallBack (bool result);
		public delegate void NewUserRegisterCallBack ();
	#endregion

	#region SERVER URL's
		/// <summary>
		/// These are set only in the constructor. The Graph query path stays relative, because
		/// FB.API resolves it against the Graph API.
		/// </summary>
		private string FACEBOOK_QUERY_URL;
		private string CUSTOMER_SERVER_URL;
		private string CUSTOMER_GAME_SERVER_URL;
		private string LEADERBOARD_URL;
		private string GAME_HISTORY_URL;
		private string FRIEND_URL;
		private string DELETE_FRIEND_URL;
		private string USER_EXISTS_CHECK_URL;
		private string APP_VERSION_URL;
	#endregion

	#region CALL BACK INSTANCES
		/// <summary>
		/// Only GetUserDetails checks its delegate for null. Every other method that reports
		/// through a delegate calls it directly, so the delegate must be set before the coroutine
		/// reaches that call.
		/// </summary>
		public FaceBookResultCallBack fbCallBack;
		public UserDetailsCallBack udCallBack;
		public UserDetailsResponseCallBack usdCallBack;
		public LeaderBoardCallBack lbCallBack;
		public GameHistoryCallBack ghCallBack;
		public GetAppVersionCallBack apCallBack;
		public GetFriendListCallBack flCallBack;
		public GetFriendRequestListCallBack frCallBack;
		public AcceptFriendRequestCallBack afrCallBack;
		public RejectFriendRequestCallBack rfrCallBack;
		public GetFriendStatusCallBack fsCallBack;
		public GetFriendRequestStatusCallBack frsCallBack;
		public UserExistanceCallBack ueCallBack;
		public NewUserRegisterCallBack nurCallBack;
	#endregion

	#region CONSTRUCTOR
		/// <summary>
		/// Picks the production or development URL set from GlobalData.IS_PRODUCTION, then replaces
		/// each backend URL with the result of GlobalData.ServerAddress.
		/// </summary>
		public ServerCommunication(){
			FACEBOOK_QUERY_URL = "/me?fields=first_name,last_name,email,gender";

			if (GlobalData.IS_PRODUCTION) {
				CUSTOMER_SERVER_URL = "http://game-prod.example/hc/v1/customer";
				CUSTOMER_GAME_SERVER_URL = "http://game-prod.example/hc/v1/game";
				LEADERBOARD_URL = "http://game-prod.example/hc/v1/leaderboard/";
				GAME_HISTORY_URL = "http://game-prod.example/hc/v1/game?customerID=";
				FRIEND_URL = "http://game-prod.example/hc/v1/friend";
				DELETE_FRIEND_URL = "http://game-prod.example/hc/v1/friend/delete?ID1=";
				USER_EXISTS_CHECK_URL = "http://game-prod.example/hc/v1/regcheck/";
				APP_VERSION_URL = "http://game-prod.example/appname?appName=konane&Os=android";
			} else {
				CUSTOMER_SERVER_URL = "http://game-dev.example/hc/v1/customer";
				CUSTOMER_GAME_SERVER_URL = "http://game-dev.example/hc/v1/game";
				LEADERBOARD_URL = "http://game-dev.example/hc/v1/leaderboard/";
				GAME_HISTORY_URL = "http://game-dev.example/hc/v1/game?customerID=";
				FRIEND_URL = "http://game-dev.example/hc/v1/friend";
				DELETE_FRIEND_URL = "http://game-dev.example/hc/v1/friend/delete?ID1=";
				USER_EXISTS_CHECK_URL = "http://game-dev.example/hc/v1/regcheck/";
				APP_VERSION_URL = "http://game-dev.example/appname?appName=konane&Os=android";
			}
			// The Graph query path is not passed through ServerAddress, because it is not a
			// backend URL.
			CUSTOMER_SERVER_URL = GlobalData.ServerAddress (CUSTOMER_SERVER_URL);
			CUSTOMER_GAME_SERVER_URL = GlobalData.ServerAddress (CUSTOMER_GAME_SERVER_URL);
			LEADERBOARD_URL = GlobalData.ServerAddress (LEADERBOARD_URL);
			GAME_HISTORY_URL = GlobalData.ServerAddress (GAME_HISTORY_URL);
			FRIEND_URL = GlobalData.ServerAddress (FRIEND_URL);
			DELETE_FRIEND_URL = GlobalData.ServerAddress (DELETE_FRIEND_URL);
			USER_EXISTS_CHECK_URL = GlobalData.ServerAddress (USER_EXISTS_CHECK_URL);
			APP_VERSION_URL = GlobalData.ServerAddress (APP_VERSION_URL);
		}
	#endregion

	#region CALL BACK WRAPPERS
		/// <summary>
		/// Each setter replaces the earlier delegate rather than adding to it, so only the latest
		/// caller is notified.
		/// </summary>
		public void SetFBCallBack(FaceBookResultCallBack callback){
			fbCallBack = callback;
		}

		public void SetUserDetailCallBack(UserDetailsCallBack callback){
			udCallBack = callback;
		}
			
		public void SetUserDetailsCallBack(UserDetailsResponseCallBack callback){
			usdCallBack = callback;
		}

		public void SetLeaderBoardCallBack(LeaderBoardCallBack callback){
			lbCallBack = callback;
		}

		public void SetGameHistoryCallBack(GameHistoryCallBack callback){
			ghCallBack = callback;
		}

		public void SetAppVersionCallBack(GetAppVersionCallBack callback){
			apCallBack = callback;
		}

		public void SetFriendListCallBack(GetFriendListCallBack callback){
			flCallBack = callback;
		}

		public void SetFriendRequestListCallBack(GetFriendRequestListCallBack callback){
			frCallBack = callback;
		}

		public void SetAcceptFriendRequestCallBack(AcceptFriendRequestCallBack callback){
			afrCallBack = callback;
		}

		public void SetRejectFriendRequestCallBack(RejectFriendRequestCallBack callback){
			rfrCallBack = callback;
		}

		public void SetFriendStatusCallBack(GetFriendStatusCallBack callback){
			fsCallBack = callback;
		}

		public void SetFriendRequestStatusCallBack(GetFriendRequestStatusCallBack callback){
			frsCallBack = callback;
		}
			
		public void SetUserExistanceCallBack(UserExistanceCallBack callback){
			ueCallBack = callback;
		}
			
		public void SetNewUserRegisterCallBack(NewUserRegisterCallBack callback){
			nurCallBack = callback;
		}
	#endregion

	/// <summary>
	/// A new user goes to the welcome scene, and everyone else goes to the menu scene.
	/// </summary>
	public void LoadNextScene(bool isNewUser){
		SceneManager.LoadScene (isNewUser ? Constants.WELCOME_SCENE : Constants.MENU_SCENE);
	}

	#region FETCH FACEBOOK PROFILE
		/// <summary>
		/// The profile arrives asynchronously in FetchProfileCallback, which builds the UserDetails
		/// and passes it to fbCallBack.
		/// </summary>
		public void FetchFBProfile(){
			FB.API(FACEBOOK_QUERY_URL,HttpMethod.GET,FetchProfileCallback,new Dictionary<string, string>());
		}
	#endregion

	#region GET SERVER DATA
		/// <summary>
		/// Fetches one customer record by usid with a GET request. The parsed response goes to
		/// usdCallBack when one is set; with no delegate set, it is saved to preferences instead.
		/// </summary>
		public IEnumerator GetUserDetails(string usid){

			Util.ShowLogs ("User Details Request Url : " + CUSTOMER_SERVER_URL + "/" + usid);

			WWW getRequest = new WWW (CUSTOMER_SERVER_URL + "/" + usid);
			yield return getRequest;

			string data = getRequest.text;
			Util.ShowLogs ("User Details DATA : " + data);

			// A failed request (network or server error) leaves the saved details as they are.
			if (getRequest.error == null) {
				// When a delegate is set, this method does not save anything, so saving is left to
				// the delegate.
				if (usdCallBack != null) {
					usdCallBack (JsonUtility.FromJson<UserDetailResponse> (data));
				} else {
					Util.SaveUserDetails (JsonUtility.FromJson<UserDetailResponse> (data));
				}
			}
			
			getRequest.Dispose ();
			getRequest = null;
		}
			
		/// <summary>
		/// Calls apCallBack with null when the body is empty or "{}", and otherwise with the parsed
		/// AppVersionCheck. It does not check the request error first.
		/// </summary>
		public IEnumerator GetAppVersion(){

			Util.ShowLogs ("App Version Url : " + APP_VERSION_URL);

			WWW getRequest = new WWW (APP_VERSION_URL);
			yield return getRequest;

			string data = getRequest.text;

			Util.ShowLogs ("App Version Data : " + data);
			// An empty body, which a failed request can also produce, takes the null branch, not
			// the parse.
			apCallBack (!data.Equals (JSONObject.EMPTY_JSON_OBJECT) && !data.Equals (string.Empty) ? JsonUtility.FromJson<AppVersionCheck> (data) : null);

			getRequest.Dispose ();
			getRequest = null;
		}

		/// <summary>
		/// Appends the usid straight onto the leaderboard URL, which ends in a slash.
		/// </summary>
		public IEnumerator GetLeaderBoardData(string usid){

			Util.ShowLogs ("Leaderboard Url : " + LEADERBOARD_URL + usid);

			WWW getRequest = new WWW (LEADERBOARD_URL + usid);
			yield return getRequest;

			string data = getRequest.text;

			Util.ShowLogs ("Get LeaderBoard DATA : " + data);

			// The body "[]" becomes null. Any other body is wrapped as the value of a single key
			// before parsing, because JsonUtility cannot parse a top-level array.
			lbCallBack (data.Equals(JSONObject.EMPTY_JSON_ARRAY) ? null : JsonUtility.FromJson<LeaderBoard> (Util.GetDalledorMessage(data)));

			getRequest.Dispose ();
			getRequest = null;
		}

		public IEnumerator GetGameHistoryData(string usid){

			Util.ShowLogs ("Game Histry Url : " + GAME_HISTORY_URL + usid);

			// The history URL ends in "customerID=", so the usid becomes that query value.
			WWW getRequest = new WWW (GAME_HISTORY_URL + usid);
			yield return getRequest;

			string data = getRequest.text;

			Util.ShowLogs ("Get Game History DATA : " + data);

			ghCallBack (data.Equals(JSONObject.EMPTY_JSON_ARRAY) ? null : JsonUtility.FromJson<GameHistory> (Util.GetDalledorMessage(data)));

			getRequest.Dispose ();
			getRequest = null;
		}

		/// <summary>
		/// Same pattern as the leaderboard, with a stricter check: a body that does not start with
		/// "[", such as an error object or an empty body, also gives null.
		/// </summary>
		public IEnumerator GetUserFriendListData(string usid){

			Util.ShowLogs ("Friend List Url : " + FRIEND_URL + "?customerID=" + usid);

			WWW getRequest = new WWW (FRIEND_URL + "?customerID=" + usid);
			yield return getRequest;

			string data = getRequest.text;

			Util.ShowLogs ("Get Friend List DATA : " + data);

			flCallBack (data.Equals (JSONObject.EMPTY_JSON_ARRAY) || !data.StartsWith("[") ? null : JsonUtility.FromJson<Friends> (Util.GetDalledorMessage(data)));

			getRequest.Dispose ();
			getRequest = null;
		}

		public IEnumerator GetUserFriendRequestListData(string usid){

			Util.ShowLogs ("Friend Request Url : " + FRIEND_URL + "/acc/" + usid);

			WWW getRequest = new WWW (FRIEND_URL + "/acc/" + usid);
			
			yield return getRequest;

			string data = getRequest.text;

			Util.ShowLogs ("Get Friend Request List DATA : " + data);

			// Requests are read from the friend URL's "/acc/" path and filtered like the friend
			// list: only a non-empty array body is parsed.
			frCallBack (data.Equals (JSONObject.EMPTY_JSON_ARRAY) || !data.StartsWith("[") ? null : JsonUtility.FromJson<Requests> (Util.GetDalledorMessage(data)));

			getRequest.Dispose ();
			getRequest = null;
		}

		/// <summary>
		/// Queries the pair with the requester as ID1 and the accepter as ID2. The raw body goes to
		/// fsCallBack unparsed, so the caller interprets it.
		/// </summary>
		public IEnumerator GetFriendStatus(string requesterUsid, string accepterUsid){

			Util.ShowLogs ("Friend Status Url : " + FRIEND_URL + "/exclusive?ID1=" + requesterUsid + "&ID2=" + accepterUsid);

			WWW getRequest = new WWW (FRIEND_URL + "/exclusive?ID1=" + requesterUsid + "&ID2=" + accepterUsid);
			
			yield return getRequest;

			string data = getRequest.text;

			Util.ShowLogs ("Get Friend Status : " + data);

			fsCallBack (data);

			getRequest.Dispose ();
			getRequest = null;
		}

		/// <summary>
		/// The delete URL already ends in "ID1=", so the requester id fills it, and the accepter
		/// follows as ID2.
		/// </summary>
		public IEnumerator DeleteFriendRequest(string requesterUsid, string accepterUsid) {

			Util.ShowLogs ("Delete Friend Request Url : " + DELETE_FRIEND_URL + requesterUsid + "&ID2=" + accepterUsid);

			WWW getRequest = new WWW (DELETE_FRIEND_URL + requesterUsid + "&ID2=" + accepterUsid);
			yield return getRequest;

				string data = getRequest.text;

				// Turning quotes into spaces lets a JSON-quoted body still contain the success
				// text, which Contains then finds.
				data = data.Replace ('"', ' ');

				Util.ShowLogs ("Delete Friend Status : " + data);

				// Reports FRIEND_REQUEST_REJECTED when the body holds the delete success text, and
				// FRIEND_REQUEST_REJECT_FAILED for anything else, including a failed request.
				rfrCallBack (data.Contains(DB_DELETE_SUCCESS) ? FriendsRequestsMenu.FRIEND_REQUEST_REJECTED : FriendsRequestsMenu.FRIEND_REQUEST_REJECT_FAILED);
			
			getRequest.Dispose ();
			getRequest = null;
		}
	#endregion

	#region GET SERVER DATA (USER EXIST)

		/// <summary>
		/// The Facebook id is appended to the registration-check URL.
		/// </summary>
		public IEnumerator CheckIsUserRegistered(string fbId){

			Util.ShowLogs ("User Exists URL : " + USER_EXISTS_CHECK_URL + fbId);

			WWW getRequest = new WWW (USER_EXISTS_CHECK_URL + fbId);
			yield return getRequest;

			string data = getRequest.text;

			Util.ShowLogs ("User Registered Status : " + data);
			// Reports true only when the body is exactly "0". Every other body, including an empty
			// one from a failed request, reports false.
			ueCallBack (data.Equals("0"));
			
			getRequest.Dispose ();
			getRequest = null;
		}
	#endregion

	#region POST SERVER DATA
		/// <summary>
		/// Posts the new user as a JSON body. On a non-empty response, it saves the returned
		/// record, marks the user logged in and calls nurCallBack. An empty response does none of
		/// these and never calls the delegate.
		/// </summary>
		public IEnumerator RegisterUser(UserDetails userDetail){

			Util.ShowLogs ("New User Register Data : " + userDetail.ToJsonString ());

			Dictionary<string,string> header = new Dictionary<string, string>();
			// Passing post data to WWW makes it a POST, and the header tells the server the body
			// is JSON.
			header.Add("Content-Type","application/json");

			byte[] jsonData = System.Text.Encoding.UTF8.GetBytes(userDetail.ToJsonString());

			WWW postRequest = new WWW(CUSTOMER_SERVER_URL,jsonData,header);
			yield return postRequest;

			string data = postRequest.text;

			Util.ShowLogs ("New User Register Response  : " + data);

			// Only non-empty text is parsed. There is no check of the request error, so a
			// non-empty error body would also reach the parse.
			if (data != null && !data.Equals (string.Empty)) {
				UserDetailResponse response = JsonUtility.FromJson<UserDetailResponse>(data);
				// All spaces are removed from city and country before saving, so "New Delhi" is
				// stored as "NewDelhi".
				response.city = response.city.Replace (" ", string.Empty);
				response.country = response.country.Replace (" ", string.Empty);
				Util.SaveUserDetails (response);
				Util.SavePreference (Constants.USER_LOGGED_IN, "true");
				// Invoke throws when no delegate was set, after the details and logged-in flag are
				// already saved.
				nurCallBack.Invoke ();
			}

			postRequest.Dispose ();
			postRequest = null;
		}

		/// <summary>
		/// Posts the game result and does not read the response, so the caller gets no success or
		/// failure signal.
		/// </summary>
		public IEnumerator InsertGameOverData(GameOverData gameOverData){

			Dictionary<string,string> header = new Dictionary<string, string>();
			header.Add("Content-Type","application/json");

			Util.ShowLogs ("Game Over Data : " + gameOverData.ToJsonString ());

			byte[] jsonData = System.Text.Encoding.UTF8.GetBytes(gameOverData.ToJsonString ());

			WWW postRequest = new WWW(CUSTOMER_GAME_SERVER_URL,jsonData,header);
			yield return postRequest;

			postRequest.Dispose ();
			postRequest = null;
		}

		public IEnumerator InsertNewFriendRequestEntery(FriendRequest friendRequest){

			Util.ShowLogs ("Friend Request Data : " + friendRequest.ToJsonString ());

			Dictionary<string,string> header = new Dictionary<string, string>();
			header.Add("Content-Type","application/json");

			byte[] jsonData = System.Text.Encoding.UTF8.GetBytes(friendRequest.ToJsonString ());

			WWW postRequest = new WWW(FRIEND_URL,jsonData,header);
			yield return postRequest;

			Util.ShowLogs ("Friend Request Response Data : " + postRequest.text);
			// Unlike deletion, this needs an exact match: the body must equal the create success
			// text to report FRIEND_REQUEST_PENDING. Anything else reports
			// FRIEND_REQUEST_CREATE_FAILED.
			frsCallBack (postRequest.text.Equals(DB_CREATE_ENTRY_SUCCESS) ? FriendsRequestsMenu.FRIEND_REQUEST_PENDING : FriendsRequestsMenu.FRIEND_REQUEST_CREATE_FAILED);

			postRequest.Dispose ();
			postRequest = null;
		}

		/// <summary>
		/// Posts already-serialized user JSON to the customer "/up" endpoint. What happens next
		/// depends on sceneName. From the login scene, it marks the user logged in and opens the
		/// menu. From the game scene, it saves the response only for the stored user. With a null
		/// scene, it saves whenever the request succeeded. Any other scene name saves nothing.
		/// </summary>
		public IEnumerator UpdateUserDetails(string data,string sceneName){

			Util.ShowLogs ("Update User Details : " + data + ":::: Scene Name : " + sceneName);

			Dictionary<string,string> header = new Dictionary<string, string>();
			header.Add("Content-Type","application/json");

			byte[] jsonData = System.Text.Encoding.UTF8.GetBytes(data);

			WWW postRequest = new WWW(CUSTOMER_SERVER_URL + "/up",jsonData,header);
			yield return postRequest;

			Util.ShowLogs ("User Details Update Reponse : " + postRequest.text);

			// The response is parsed before any error check, for every branch.
			UserDetailResponse response = JsonUtility.FromJson<UserDetailResponse> (postRequest.text);

			if (sceneName != null) {
				if (sceneName.Equals (Constants.LOGIN_SCENE)) {
					Util.SavePreference (Constants.USER_LOGGED_IN, "true");
					// The login path does not look at the request error or the response, and
					// always moves on to the menu scene.
					LoadNextScene (false);
				} else if (sceneName.Equals (Constants.GAME_SCENE)) {
					// Saving needs both a successful request and a response usid that matches the
					// stored USER_ID, so another user's record never overwrites the local one.
					if (postRequest.error == null && Util.GetPreference (Constants.USER_ID).Equals (response.usid)) {
						Util.ShowLogs ("Saving User Details Update Reponse into shared preference : " + response.ToJsonString ());
						Util.SaveUserDetails (response);
					}
				}
			} else if (postRequest.error == null) {
				Util.SaveUserDetails (response);
			}

			postRequest.Dispose ();
			postRequest = null;
		}

		public IEnumerator AcceptFriendRequestStatusUpdate(string requesterUsid, string accepterusid){

			// Builds {"req_usid":...,"acc_usid":...,"status":...} with the accepted status code.
			// The object is serialized twice, once for the log and once for the body, and the
			// builder reset keeps both the same.
			JSONObject data = new JSONObject ();
			data.AddString ("req_usid", requesterUsid);
			data.AddString ("acc_usid", accepterusid);
			data.AddInt ("status", FriendsRequestsMenu.FRIEND_REQUEST_ACCEPTED);

			Util.ShowLogs ("Update Friend Request Data : " + data.ToJsonObjectString ());

			Dictionary<string,string> header = new Dictionary<string, string>();
			header.Add("Content-Type","application/json");

			byte[] jsonData = System.Text.Encoding.UTF8.GetBytes(data.ToJsonObjectString ());

			WWW postRequest = new WWW (FRIEND_URL + "/up", jsonData, header);
			yield return postRequest;

			Util.ShowLogs ("Update Friend Request Response : " + postRequest.text);
			// Reports FRIEND_REQUEST_ACCEPTED only when the body exactly equals the update success
			// text, and otherwise FRIEND_REQUEST_ACCEPT_FAILED.
			afrCallBack (postRequest.text.Equals(DB_UPDATE_SUCCESS) ? FriendsRequestsMenu.FRIEND_REQUEST_ACCEPTED : FriendsRequestsMenu.FRIEND_REQUEST_ACCEPT_FAILED);

			postRequest.Dispose ();
			postRequest = null;
		}
	#endregion

	#region FACEBOOK CALL BACKS
		private void FetchProfileCallback(IGraphResult result){
			// The cast assumes the Graph result dictionary is a Dictionary<string, object>.
			Dictionary<string, object> resultDict = (Dictionary<string, object>) result.ResultDictionary;

			UserDetails userDetails = new UserDetails ();

			// Only first_name, last_name, email and id are copied. Gender is requested by the
			// query and logged here, but no case copies it.
			foreach (string rdKey in resultDict.Keys) {
				Util.ShowLogs ("Key : " + rdKey + " :::: Value : " + resultDict[rdKey]);
				switch(rdKey){
				case "first_name" :
					userDetails.customer_first_name = resultDict [rdKey].ToString ();
					break;
				case "last_name" :
					userDetails.customer_last_name = resultDict [rdKey].ToString ();
					break;
				case "email" :
					userDetails.email = resultDict [rdKey].ToString ();
					break;
				case "id" :
					// The Graph id is used both as the login identifier and to build the large
					// profile picture URL.
					userDetails.login_identifier = resultDict [rdKey].ToString ();
					userDetails.profile_picture_url = "https://graph.facebook.com/" + resultDict [rdKey].ToString () + "/picture?type=large";
					break;
				}
			}

			// The running build's version is attached before the details go to fbCallBack.
			userDetails.app_version = Application.version;
			fbCallBack (userDetails);
		}

	#endregion

}
