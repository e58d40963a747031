/*
 * Lists the user's friends as rows in a scroll view, each with a name, the month and year they
 * became friends, a country flag and a photo. Enabling the object, or the profile popup closing,
 * clears the rows and requests the friend list from the server. The reply fills FriendList, one
 * row is instantiated per friend, and a coroutine per row downloads the photo before
 * ImageDownloaded fills that row in, so rows are completed in download order, not list order.
 * Tapping a photo opens that friend's details through UserProfile, once until Is_Prefeb_Clicked is
 * reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class DisplayFriends : MonoBehaviour
{
    List<ItemView> views = null;
    UserProfile userProfile;
    private delegate void ImageDownloadCallback(Sprite image, FriendsContent pojoObject, GameObject gameObject);

    [Header("Scroll View Component")]
    [SerializeField] RectTransform preFeb = null;
    [SerializeField] ScrollRect scrollView = null;
    [SerializeField] RectTransform content = null;

    [Header("Popups")]
    [SerializeField] GameObject noFriends = null;
    ImageDownloadCallback callback;

    public List<FriendsContent> FriendList { get; set; }

    private void Awake()
    {
        // Reset here so a tap in this new instance is accepted; UserPicClicked sets it to block
        // further taps.
        GlobalData.Is_Prefeb_Clicked = false;
        userProfile = FindObjectOfType<UserProfile>();
        FriendList = new List<FriendsContent>();
        views = new List<ItemView>();
        // UserProfile calls ClosePopupCallBack when its friend popup closes, so the list is
        // rebuilt from fresh server data.
        userProfile.SetFriendClosePopupCallBack(ClosePopupCallBack);
        callback += ImageDownloaded;
    }


    private void OnEnable()
    {
        ClosePopupCallBack();
    }

    private void FetchFriendData()
    {
        ServerCommunication serverCommunication = new ServerCommunication();
        serverCommunication.SetFriendListCallBack(FriendsDetails);
        // Debug builds ask for a fixed user id instead of the one stored in preferences.
        if (GlobalData.IS_DEBUG)
            StartCoroutine(serverCommunication.GetUserFriendListData("00000000-0000-0000-0000-000000000000"));
        else
            StartCoroutine(serverCommunication.GetUserFriendListData(Util.GetPreference(Constants.USER_ID)));
    }

    /// <summary>
    /// Method to setup the item view.
    /// </summary>
    ItemView InitializeLeftItemView(GameObject viewGameObject, FriendsContent pojoObject, Sprite finalImage)
    {
        ItemView itemView = new ItemView(viewGameObject.transform);
        itemView.userName.text = pojoObject.name;
        // Keeps the part before 'T' and splits it on '-', so data[0] is the year and data[1] the
        // month; a month of "03" picks Constants.MONTHS[2].
        string[] data = pojoObject.last_modified_datetime.Split('T')[0].Split('-');
        itemView.friendSince.text = "Friend since: " + Constants.MONTHS[int.Parse(data[1]) - 1] + " " + data[0];
        // Spaces are stripped to match the flag resource names, and "N.A" falls back to the Earth
        // flag.
        string country = pojoObject.country.Replace(" ",string.Empty);
        itemView.userFlag.sprite = Resources.Load<Sprite>("Country Flags/flag-of-" + (!country.Equals("N.A") ? country : "Earth"));
        itemView.userImage.sprite = finalImage;
        itemView.userImage.GetComponent<Button>().onClick.AddListener(() =>
        {
            UserPicClicked(pojoObject.usid);
        });
        return itemView;
    }

    /// <summary>
    /// Show the user details.
    /// </summary>
    IEnumerator ShowUserDetails(FriendsContent obj, GameObject go)
    {
        WWW www = new WWW(obj.photo);
        yield return www;
        Texture2D texture = www.texture;
        // The sprite covers the whole texture with its pivot at the bottom-left corner.
        Sprite userProfilePic = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0));
        www.Dispose();
        www = null;
        // A row destroyed by a refresh while its photo downloaded is skipped.
        if (go != null)
            callback(userProfilePic, obj, go);
    }

    public void ShowFriendData()
    {
        noFriends.SetActive(false);
        views.Clear();

        foreach (Transform t in content)
        {
            Destroy(t.gameObject);
        }

        FriendsContent[] friendsContents = FriendList.ToArray();
        foreach (FriendsContent friendsContent in friendsContents)
        {
            GameObject tempObject = Instantiate(preFeb.gameObject);
            tempObject.transform.SetParent(content, false);
            StartCoroutine(ShowUserDetails(friendsContent, tempObject));
        }
    }

    private void FriendsDetails(Friends objects)
    {
        // A null reply only shows the no-friends popup; FriendList keeps its previous contents.
        if (objects == null)
        {
            noFriends.SetActive(true);
            return;
        }
        FriendList.Clear();
        foreach (FriendsContent obj in objects.adoopemessage)
        {
            FriendList.Add(obj);
        }
        ShowFriendData();
    }

    private void ImageDownloaded(Sprite image, FriendsContent obj, GameObject instance)
    {
        ItemView view = InitializeLeftItemView(instance, obj, image);
        views.Add(view);
    }

    private void ClosePopupCallBack()
    {
        views.Clear();
        foreach (Transform t in content)
        {
            Destroy(t.gameObject);
        }
        FetchFriendData();
    }

    private void UserPicClicked(string usid)
    {
        if (!GlobalData.Is_Prefeb_Clicked)
        {
            GlobalData.Is_Prefeb_Clicked = true;
            userProfile.GetUserDetails(usid);
        }
    }

    public class ItemView
    {
        /// <summary>
        /// Child components of view object.
        /// </summary>
        public Text userName;
        public Image userImage;
        public Image userFlag;
        public Text friendSince;
        public Button challangeButton;

        /// <summary>
        /// Each path must exist under the row prefab, since Transform.Find returns null for a
        /// missing child and GetComponent on that would throw.
        /// </summary>
        public ItemView(Transform rootView)
        {
            userName = rootView.Find("Name&Elo").GetComponent<Text>();
            userImage = rootView.Find("Playermask/mask holder/image").GetComponent<Image>();
            userFlag = rootView.Find("flag").GetComponent<Image>();
            friendSince = rootView.Find("FriendsSince").GetComponent<Text>();
            challangeButton = rootView.Find("Challenge Button").GetComponent<Button>();
        }
    }
}
