/*
 * Drives the main menu drawer. On wake it shows the signed-in player's name, picture, rating, flag
 * and app version, from cached details or after a fresh fetch when the menu-tap flag is set. Its
 * buttons close the drawer through MainPanel, then either open the rules, legal, rating or
 * settings popup or hand off to rating, sharing, an outside page or logout. A popup opens by
 * playing PopupOpen and setting its Open flag, and rules and legal also switch on their OtherMenus
 * pager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;
using Facebook.Unity;

public class MenuPanel : MonoBehaviour
{
    private const string COMPANY_URL = "http://checkers-studio.example/";

    /// <summary>
    /// Located by type in Awake. It closes the drawer and owns the menu and friend buttons that are
    /// hidden while a popup is up.
    /// </summary>
    private MainPanel mainPanel;

    private Animation rulesGameObjectAnimation;
    private OtherMenus rulesMenu;

    private Animation eloGameObjectAnimation;

    private Animation legalGameObjectAnimation;
    private OtherMenus legalMenu;

    private Animation settingsGameObjectAnimation;

    [Header("Menu Panel Game Object")]
    [SerializeField]
    private GameObject transparentScreen;
    [SerializeField]
    private GameObject rulesGameObject;
    [SerializeField]
    private GameObject eloGameObject;
    [SerializeField]
    private GameObject legalGameObject;
    [SerializeField]
    private GameObject settings;
    [SerializeField]
    private GameObject gameRules;

    [Header("UI Displays")]
    [SerializeField]
    private Text playerName;
    [SerializeField]
    private Image playerProfilePicture;
    [SerializeField]
    private Text playerEloRating;
    [SerializeField]
    private Image playerCountryFlag;
    [SerializeField]
    private Text applicationVersion;

    public bool RulesOpen { get; private set; }
    public bool LegalOpen { get; private set; }
    public bool EloOpen { get; private set; }
    public bool SettingsOpen { get; private set; }

    private void Awake()
    {
        rulesGameObjectAnimation = rulesGameObject.GetComponent<Animation>();
        rulesMenu = rulesGameObject.GetComponent<OtherMenus>();

        eloGameObjectAnimation = eloGameObject.GetComponent<Animation>();

        legalGameObjectAnimation = legalGameObject.GetComponent<Animation>();
        legalMenu = legalGameObject.GetComponent<OtherMenus>();

        settingsGameObjectAnimation = settings.GetComponent<Animation>();

        mainPanel = FindObjectOfType<MainPanel>();

        // When the flag is "true" it is cleared first, so only this load goes to the server, and
        // UserDetailsCallBack saves and then shows the result. Any other value shows the details
        // already cached by Util.
        if (Util.GetPreference(Constants.IS_MENU_TAPPED).Equals("true"))
        {
            Util.SavePreference(Constants.IS_MENU_TAPPED,"false");
            ServerCommunication serverCommunication = new ServerCommunication();
            serverCommunication.SetUserDetailsCallBack(UserDetailsCallBack);
            StartCoroutine(serverCommunication.GetUserDetails(Util.GetPreference(Constants.USER_ID)));
        }
        else
            StartCoroutine(DisplayUserDetails());
    }

    private IEnumerator DisplayUserDetails()
    {
        // The picture download must finish before any field is filled, so name, rating and flag
        // all appear together.
        UserDetailResponse userDetails = Util.GetUserDetails();
        Debug.LogError("MENU PANEL USER DETAIL DATA : "+userDetails.ToJsonString());
        WWW www = new WWW(userDetails.profile_picture_url);
        yield return www;
        // Spaces are stripped to form the flag resource name, e.g. "New Zealand" loads "Country
        // Flags/flag-of-NewZealand"; "N.A" loads the Earth flag instead.
        string country = userDetails.country.Replace(" ", string.Empty);
        Texture2D texture = www.texture;
        playerProfilePicture.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        playerName.text = userDetails.customer_first_name+" "+userDetails.customer_last_name;
        playerEloRating.text = userDetails.rating.ToString();
        playerCountryFlag.sprite = Resources.Load<Sprite>("Country Flags/flag-of-" + (!country.Equals("N.A")?country:"Earth"));
        applicationVersion.text = "Hello Checkers V" + Application.version;
        www.Dispose();
        www = null;
    }

    /// <summary>
    /// After a 0.3 s wait, builds an Android ACTION_SEND intent carrying the stored invite message
    /// as plain text. It launches the intent through a chooser titled "Share" from Unity's current
    /// activity. These Java calls only resolve on Android.
    /// </summary>
    private IEnumerator AndroidShare()
    {
        yield return new WaitForSeconds(0.3f);
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent");

        intent.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), Util.GetPreference(Constants.INVITE_MESSAGE));
        intent.Call<AndroidJavaObject>("setType", "text/plain");

        AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intent, "Share");
        currentActivity.Call("startActivity", chooser);
    }

    /// <summary>
    /// Saving first matters because DisplayUserDetails reads from Util's cache, so this is what
    /// makes it show the new data.
    /// </summary>
    private void UserDetailsCallBack(UserDetailResponse data)
    {
        Util.SaveUserDetails(data);
        StartCoroutine(DisplayUserDetails());
    }

    public void GoToMainMenu()
    {
        if (mainPanel != null)
        {
            mainPanel.CloseMenuPanel();
        }
    }

    public void OpenRules()
    {
        // Opening a popup always closes the drawer first, then hides the main panel's menu and
        // friend buttons until the matching Close call restores them.
        mainPanel.CloseMenuPanel();
        // Showing the text pages and setting IsOpen makes the rules pager react to swipes and
        // arrow buttons.
        rulesMenu.Texts.gameObject.SetActive(true);
        rulesMenu.IsOpen = true;
        mainPanel.menuButton.SetActive(false);
        mainPanel.friendButton.SetActive(false);
        rulesGameObjectAnimation.Play("PopupOpen");
        RulesOpen = true;
    }

    /// <summary>
    /// Reverses OpenRules. The pager stops reading input as soon as IsOpen is false, while the
    /// close animation still plays.
    /// </summary>
    public void CloseRules()
    {
        rulesMenu.Texts.gameObject.SetActive(false);
        rulesMenu.IsOpen = false;
        mainPanel.menuButton.SetActive(true);
        mainPanel.friendButton.SetActive(true);
        rulesGameObjectAnimation.Play("PopupClose");
        RulesOpen = false;
    }

    public void RateUs()
    {
        mainPanel.CloseMenuPanel();
        Util.OpenPlayStore();
    }

    public void OpenLegal()
    {
        mainPanel.CloseMenuPanel();
        legalMenu.Texts.gameObject.SetActive(true);
        legalMenu.IsOpen = true;
        mainPanel.menuButton.SetActive(false);
        mainPanel.friendButton.SetActive(false);
        legalGameObjectAnimation.Play("PopupOpen");
        LegalOpen = true;
    }

    public void CloseLegal()
    {
        legalMenu.Texts.gameObject.SetActive(false);
        legalMenu.IsOpen = false;
        mainPanel.menuButton.SetActive(true);
        mainPanel.friendButton.SetActive(true);
        legalGameObjectAnimation.Play("PopupClose");
        LegalOpen = false;
    }

    public void OpenEloRating()
    {
        mainPanel.CloseMenuPanel();
        mainPanel.menuButton.SetActive(false);
        mainPanel.friendButton.SetActive(false);
        eloGameObjectAnimation.Play("PopupOpen");
        EloOpen = true;
    }

    public void CloseEloRating()
    {
        mainPanel.menuButton.SetActive(true);
        mainPanel.friendButton.SetActive(true);
        eloGameObjectAnimation.Play("PopupClose");
        EloOpen = false;
    }

    /// <summary>
    /// Settings is activated and animated without touching the main panel's buttons.
    /// </summary>
    public void OpenSettings()
    {
        mainPanel.CloseMenuPanel();
        settingsGameObjectAnimation.Play("PopupOpen");
        settings.SetActive(true);
        SettingsOpen = true;
    }

    public void CloseSettings()
    {
        settingsGameObjectAnimation.Play("PopupClose");
        SettingsOpen = false;
    }

    public void inviteFriendButtonTapped()
    {
        mainPanel.CloseMenuPanel();
        StartCoroutine(AndroidShare());
    }

    public void AboutUs()
    {
        mainPanel.CloseMenuPanel();
        Application.OpenURL(COMPANY_URL);
        
    }

    /// <summary>
    /// Signs out of Facebook, closes the game socket and stores "false" under the logged-in key
    /// before the login scene replaces this one.
    /// </summary>
    public void Logout()
    {
        FB.LogOut();
        SocketFactory.CloseSocket();
        Util.SavePreference(Constants.USER_LOGGED_IN, "false");
        SceneManager.LoadScene(Constants.LOGIN_SCENE);
    }
}
