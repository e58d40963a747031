/*
 * Lists the current user's past games, one row per game, showing the opponent's name with rating,
 * flag and photo, and whether the user won. Awake fetches the history once. The reply creates a
 * row per game and starts a download of the opponent's photo, and the row's labels are filled only
 * when that photo arrives. Tapping a row saves the viewer id, the current scene name and the game
 * as JSON to preferences and loads the game scene; tapping the photo opens the opponent's profile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

public class GameHistoryList : MonoBehaviour
{
    /// <summary>
    /// Finds a row's widgets by their child paths under the prefab; winStatus is the text inside
    /// the win badge.
    /// </summary>
    public class ItemView
    {
        public Text userName, winStatus;
        public Image userImage, flag;

        public ItemView(Transform rootView)
        {
            userName = rootView.Find("Name").GetComponent<Text>();
            flag = rootView.Find("flag").GetComponent<Image>();
            userImage = rootView.Find("Playermask/mask holder/image").GetComponent<Image>();
            winStatus = rootView.Find("won image/won text").GetComponent<Text>();
        }
    }

    [Header("Scroll View Component")]
    [SerializeField] RectTransform prefab;
    [SerializeField] ScrollRect scrollView;
    [SerializeField] RectTransform content;
    [SerializeField] GameObject historyStatus;

    /// <summary>
    /// A fixed test id in debug mode, otherwise the stored user id. It decides which side of each
    /// game is the opponent.
    /// </summary>
    private string USID;
    List<ItemView> views;
    UserProfile userProfile;

    private delegate void ImageDownloadCallback(Sprite image, History pojoObject, GameObject gameObject);
    ImageDownloadCallback callback;

    void Awake()
    {
        // Both tap guards are globals and are reset on entry, so a guard left set by another scene
        // doesn't block taps here.
        GlobalData.Is_GameHistory_Clicked = false;
        GlobalData.Is_Prefeb_Clicked = false;
        // Take if from Login.
        USID = (GlobalData.IS_DEBUG) ? "00000000-0000-4000-8000-000000000001" : Util.GetPreference(Constants.USER_ID);
        userProfile = FindObjectOfType<UserProfile>();
        views = new List<ItemView>();
        callback += ImageDownloaded;
        GetGameHistoryData();
    }

    void GetGameHistoryData()
    {
        ServerCommunication serverCommunication = new ServerCommunication();
        serverCommunication.SetGameHistoryCallBack(GameHistoryDetails);
        StartCoroutine(serverCommunication.GetGameHistoryData(USID));
    }

    IEnumerator ShowUserDetails(History obj, GameObject go)
    {
        // Loads the white player's photo when the user played black, otherwise the black player's,
        // so the row shows the opponent.
        WWW www = new WWW(USID.Equals(obj.black_customer_usid) ? obj.wphoto : obj.bphoto);
        yield return www;
        Texture2D texture = www.texture;
        Sprite userProfilePic = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        www.Dispose();

        www = null;
        callback(userProfilePic, obj, go);
    }

    ItemView InitializeItemView(GameObject viewGameObject, History pojoObject, Sprite finalImage)
    {
        ItemView itemView = new ItemView(viewGameObject.transform);

        // Stays "N.A", and so shows the Earth flag, when the user is neither player; the name and
        // status then keep the prefab's text.
        string country = "N.A";
        // The result is "black-white", as GameSettings stores it, so result[0] is black's score; a
        // black player who scored 1 sees WON.
        string[] result = pojoObject.result.Split('-');
        itemView.userImage.sprite = finalImage;

        if (USID.Equals(pojoObject.black_customer_usid))
        {
            itemView.userName.text = pojoObject.wname + " (" + pojoObject.white_elo_post + ")";
            // Any string other than "1" shows LOST in red.
            itemView.winStatus.text = (result[0].Equals("1")) ? "WON" : "LOST";
            itemView.winStatus.color = (result[0].Equals("1")) ? Color.green : Color.red;
            country = pojoObject.wcountry.Replace(" ", string.Empty);
        }
        else if (USID.Equals(pojoObject.white_customer_usid))
        {
            itemView.userName.text = pojoObject.bname + " (" + pojoObject.black_elo_post + ")";
            // As white, the user's score is result[1], so a result of "0-1" shows WON in green.
            itemView.winStatus.text = (result[1].Equals("1")) ? "WON" : "LOST";
            itemView.winStatus.color = (result[1].Equals("1")) ? Color.green : Color.red;
            country = pojoObject.bcountry.Replace(" ", string.Empty);
        }

        itemView.flag.sprite = Resources.Load<Sprite>("Country Flags/flag-of-" + (!country.Equals("N.A") ? country : "Earth"));


        itemView.userImage.GetComponent<Button>().onClick.AddListener
        (
            delegate
            {
                // Opens the other player's profile: the white player when the user played black,
                // otherwise the black player.
                ShowUserProfile(USID.Equals(pojoObject.black_customer_usid) ? pojoObject.white_customer_usid : pojoObject.black_customer_usid);
            }
        );

        return itemView;
    }

    /// <summary>
    /// A null reply shows the status text with a no-games message. Otherwise one row is added per
    /// game, in reply order, and each row is wired to open its own game.
    /// </summary>
    void GameHistoryDetails(GameHistory objects)
    {
        views.Clear();
        if (objects == null)
        {
            historyStatus.SetActive(true);
            historyStatus.GetComponent<Text>().text = "No games played yet.";
            return;
        }
        foreach (History obj in objects.adoopemessage)
        {
            GameObject go = Instantiate(prefab.gameObject);
            go.transform.SetParent(content, false);
            go.GetComponent<Button>().onClick.AddListener
            (
                delegate
                {
                    // Each iteration's obj is captured separately, so every row opens its own
                    // game.
                    ShowGameHistory(USID, obj);
                }
            );
            StartCoroutine(ShowUserDetails(obj, go));
        }
    }

    void ImageDownloaded(Sprite image, History obj, GameObject instance)
    {
        views.Add(InitializeItemView(instance, obj, image));
    }

    void ShowGameHistory(string usid, History obj)
    {
        // The guard makes repeated taps before the scene loads start only one load. The three
        // preferences are written before LoadScene, so they are already stored when the next scene
        // starts.
        if (!GlobalData.Is_GameHistory_Clicked)
        {
            GlobalData.Is_GameHistory_Clicked = true;
            Util.SavePreference(Constants.GAME_HISTORY_VIEWER, usid);
            Util.SavePreference(Constants.PREVIOUS_SCENE, SceneManager.GetActiveScene().name);
            Util.SavePreference(Constants.GAME_HISTORY_OBJECT, obj.ToJsonString());
            SceneManager.LoadScene(Constants.GAME_SCENE);
        }
    }

    void ShowUserProfile(string usid)
    {
        // Uses the same global guard as the request list's photo taps; only the first tap is
        // passed on.
        if (!GlobalData.Is_Prefeb_Clicked)
        {
            GlobalData.Is_Prefeb_Clicked = true;
            userProfile.GetUserDetails(usid);
        }

    }

}
