/*
 * Hooks Firebase Cloud Messaging into the menu and friend-request scenes. In the menu scene Awake
 * initializes Firebase only while the static count is zero. The async continuation only raises a
 * static flag, and Update then subscribes the token and message handlers and clears the flag. In
 * the friend-request scene Awake subscribes directly, without initializing. A received token is
 * sent to the server with the stored user id; messages are only logged.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using Firebase.Messaging;
using Firebase;

public class DalledorNotification : MonoBehaviour {

    /// <summary>
    /// Static, so it outlives scene changes: it becomes nonzero after a successful initialization
    /// and then blocks repeat initialization from the menu scene.
    /// </summary>
    private static int count = 0;
    private static bool isFirebaseInitialize = false;
    private string sceneName;

    public NotificationCallBack nCallBack;

    public delegate void NotificationCallBack(string message);

    public void SetNotificationCallBack(NotificationCallBack callback) {
        nCallBack = callback;
    }
    void Awake () {
        isFirebaseInitialize = false;
        sceneName = SceneManager.GetActiveScene().name;
        Util.ShowLogs("Dalledor Notification Count : " + count);

        if (sceneName.Equals(Constants.MENU_SCENE) && count == 0)
        {
            InitializeFirebase();
        }
        else if (sceneName.Equals(Constants.FRIEND_REQUEST_SCENE)) {
            FirebaseMessaging.TokenReceived += OnTokenReceived;
            FirebaseMessaging.MessageReceived += OnMessageReceived;
        }
    }

    private void Update()
    {
        if (isFirebaseInitialize)
        {
            isFirebaseInitialize = false;
            FirebaseMessaging.TokenReceived += OnTokenReceived;
            FirebaseMessaging.MessageReceived += OnMessageReceived;
        }
    }

    public void InitializeFirebase()
    {
        Util.ShowLogs("Initializing FireBase... From Scene : " + sceneName);
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            var dependencyStatus = task.Result;
            if (dependencyStatus == Firebase.DependencyStatus.Available)
            {
                isFirebaseInitialize = true;
                Util.ShowLogs("Firebase Initialize Successfully...");
                count++;
            }
            else
            {
                // A failure resets count to zero so that the next menu-scene Awake tries again.
                count = 0;
                Util.ShowLogs(string.Format(
                  "Could not resolve all Firebase dependencies: {0}", dependencyStatus));
            }
        });
    }

    private void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        Util.ShowLogs("Received Registration Token");
        JSONObject json = new JSONObject();
        json.AddString("usid", Util.GetPreference(Constants.USER_ID));
        json.AddString("device_token", token.Token);
        // Pairs the stored user id with the new token; the null argument passes no callback for
        // the update result.
        StartCoroutine(new ServerCommunication().UpdateUserDetails(json.ToJsonObjectString(), null));
    }

    private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        Util.ShowLogs("Message Recieved : " + e.Message.From);
        Util.ShowLogs("Message Title : " + e.Message.Notification?.Title);
        Util.ShowLogs("Message Body : " + e.Message.Notification?.Body);
    }
}
