/*
 * Switches between the friends page and the requests page of one scene and tracks which of them is
 * open in two flags. The Escape key first closes an open user profile and loads the menu scene
 * only when no profile is open.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FriendsRequestsMenu : MonoBehaviour
{
    /// <summary>
    /// Friend request status codes, as the server's replies map onto them.
    /// </summary>
    public const int NOT_FRIEND = 100;
    public const int FRIEND_REQUEST_PENDING = 0;
    public const int FRIEND_REQUEST_ACCEPTED = 1;
    public const int FRIEND_REQUEST_REJECTED = 2;
    public const int FRIEND_REQUEST_ACCREJ = 3;
    public const int FRIEND_REQUEST_CREATE_FAILED = -1;
    public const int FRIEND_REQUEST_ACCEPT_FAILED = -2;
    public const int FRIEND_REQUEST_REJECT_FAILED = -3;
    public const int FRIEND_REQUEST_ACCREJ_FAILED = -4;

    [Header("Switch Scene")]
    [SerializeField] GameObject friendsPage;
    [SerializeField] GameObject requestsPage;

    UserProfile userProfile;

    /// <summary>
    /// FriendOpen starts true and RequestOpen starts false. After that, each GoTo method sets
    /// exactly one of them to true.
    /// </summary>
    public bool FriendOpen { get; private set; }
    public bool RequestOpen { get; private set; }

    void Awake()
    {
        FriendOpen = true;
        userProfile = FindObjectOfType<UserProfile>();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The profile is closed first, so a single Escape press never both closes the profile
            // and leaves the scene.
            if (userProfile.IsProfileOpen)
            {
                userProfile.PopUpCanelButtonTapped();
            }
            else
            {
                ReturnToMenu();
            }
        }
    }

    public void GoToFriends()
    {
        // Each GoTo method updates the flags first and then shows one page and hides the other.
        FriendOpen = true;
        RequestOpen = false;
        friendsPage.SetActive(true);
        requestsPage.SetActive(false);
    }

    public void GoToRequests()
    {
        FriendOpen = false;
        RequestOpen = true;
        requestsPage.SetActive(true);
        friendsPage.SetActive(false);
    }

    public void ReturnToMenu()
    {
        SceneManager.LoadScene(Constants.MENU_SCENE);
    }

}
