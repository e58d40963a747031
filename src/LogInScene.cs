using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/*
 * Class: To Handle Log In Scene
 */
public class LogInScene : MonoBehaviour {

    private ServerCommunication serverCommunication;
    private UserDetails userDetails;

    /// <summary>
    /// The app settings are saved first; a player still logged in then goes straight to the menu.
    /// </summary>
    void Awake()
    {
        serverCommunication = new ServerCommunication();
        serverCommunication.SetAppVersionCallBack(AppVersionCallBack);
        StartCoroutine(serverCommunication.GetAppVersion());
    }

    private void AppVersionCallBack(AppVersionCheck appVersionData)
    {
        if (appVersionData != null)
        {
            Util.SavePreference(Constants.VIDEO_ID, appVersionData.video_id);
            Util.SavePreference(Constants.INVITE_MESSAGE, appVersionData.invite_friends_msg);
            Util.SavePreference(Constants.AD_MOB_APP_ID, appVersionData.admob_app_id);
            Util.SavePreference(Constants.AD_MOB_320_50, appVersionData.admob_320x50);
            Util.SavePreference(Constants.AD_MOB_320_250, appVersionData.admob_320x250);
            Util.SavePreference(Constants.IN_MOBI_ACC_ID, appVersionData.inmobi_account_id);
            Util.SavePreference(Constants.IN_MOBI_320_50, appVersionData.inmobi_320x50);
            Util.SavePreference(Constants.IN_MOBI_320_250, appVersionData.inmobi_320x250);
        }
        if (Util.GetPreference(Constants.USER_LOGGED_IN).Equals("true"))
        {
            serverCommunication.LoadNextScene(false);
        }
    }

    // BUTTON ACTION INVOKE WHEN TAPPED
    public void LogIn()
    {
        FB.LogInWithReadPermissions(new List<string> { "public_profile", "email" }, LogInCallBack);
    }

    /// <summary>
    /// A cancelled login stays on this scene.
    /// </summary>
    private void LogInCallBack(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            serverCommunication.SetFBCallBack(FaceBookResultCallBack);
            serverCommunication.FetchFBProfile();
        }
    }

    private void FaceBookResultCallBack(UserDetails details)
    {
        userDetails = details;
        serverCommunication.SetUserExistanceCallBack(UserExistanceCallBack);
        StartCoroutine(serverCommunication.CheckIsUserRegistered(details.login_identifier));
    }

    /// <summary>
    /// A new player is registered and welcomed; a known one is logged in and sent to the menu.
    /// </summary>
    private void UserExistanceCallBack(bool isNewUser)
    {
        if (isNewUser)
        {
            serverCommunication.SetNewUserRegisterCallBack(NewUserRegisterCallBack);
            StartCoroutine(serverCommunication.RegisterUser(userDetails));
        }
        else
        {
            JSONObject json = new JSONObject();
            json.AddString("usid", Util.GetPreference(Constants.USER_ID));
            json.AddString("app_version", Application.version);
            StartCoroutine(serverCommunication.UpdateUserDetails(json.ToJsonObjectString(), Constants.LOGIN_SCENE));
        }
    }

    private void NewUserRegisterCallBack()
    {
        serverCommunication.LoadNextScene(true);
    }
}
