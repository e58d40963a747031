using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Menu scene's main screen: opens and closes the menu panel, leads to a game or to the friends
/// scene, and closes the open popup on the Android back key.
/// </summary>
public class MainPanel : MonoBehaviour
{
    private MenuPanel menuPanelScript;
    private UserProfile userProfile;

    [Header("Main Panel Game Object")]
    [SerializeField]
    private GameObject menuPanel;
    public GameObject menuButton;
    public GameObject friendButton;

    public bool MenuOpen { get; private set; }
    public bool ProfileOpen { get; set; }

    private void Awake()
    {
        menuPanelScript = FindObjectOfType<MenuPanel>();
        userProfile = FindObjectOfType<UserProfile>();
    }

    /// <summary>
    /// Back closes the open popup first, then the profile, then the menu panel.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (menuPanelScript.RulesOpen)
                menuPanelScript.CloseRules();
            else if (menuPanelScript.LegalOpen)
                menuPanelScript.CloseLegal();
            else if (menuPanelScript.EloOpen)
                menuPanelScript.CloseEloRating();
            else if (menuPanelScript.SettingsOpen)
                menuPanelScript.CloseSettings();
            else if (ProfileOpen)
                userProfile.PopUpCanelButtonTapped();
            else if (MenuOpen)
                CloseMenuPanel();
        }
    }

    public void OpenMenuPanel()
    {
        menuPanel.SetActive(true);
        MenuOpen = true;
    }

    public void CloseMenuPanel()
    {
        menuPanel.SetActive(false);
        MenuOpen = false;
    }

    // BUTTON ACTION INVOKE WHEN TAPPED
    public void PlayGame()
    {
        SceneManager.LoadScene(Constants.SEARCHING_SCENE);
    }

    public void GoToFriends()
    {
        SceneManager.LoadScene(Constants.FRIEND_REQUEST_SCENE);
    }
}
