/*
 * Button handler that opens the studio's Facebook page in the Facebook app when its Android
 * package is installed, and in the web browser otherwise.
 */
using UnityEngine;

public class FacebookPopup : MonoBehaviour {

    private const string FB_PKG_NAME = "com.facebook.katana";
    private const string FB_APP_URL = "fb://page/FACEBOOK_PAGE_ID/";
    private const string FB_BROWSER_URL = "https://www.facebook.com/examplegamesstudio/";
    // BUTTON ACTION INVOKE WHEN TAPPED
    public void FaceBookAdd()
    {
        bool isFBInstalled = Util.CheckAppExistanceInAndroid(FB_PKG_NAME);
        Debug.LogError("is FB App Present : "+isFBInstalled);
        Application.OpenURL(isFBInstalled ? FB_APP_URL : FB_BROWSER_URL);
    }
}
