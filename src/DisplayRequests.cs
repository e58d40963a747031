/*
 * Shows the current user's incoming friend requests as a scrollable list of rows with accept and
 * decline buttons. Each time the object is enabled, and when the profile popup reports closing,
 * the rows are wiped and the list is fetched again from the server. The reply fills requestList,
 * and ShowUserRequestData creates one row per request, then downloads each requester's photo in a
 * coroutine and fills the row only once the photo arrives. Accepting or rejecting calls the
 * server; on success the entry is dropped from requestList and the rows are rebuilt, and an
 * accepted one is also appended to the friends list that DisplayFriends shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DisplayRequests : MonoBehaviour
{
    /// <summary>
    /// Finds a row's widgets by their child paths under the row prefab. If a child is renamed in
    /// the prefab, Transform.Find returns null and the GetComponent call throws.
    /// </summary>
    public class ItemView
    {
        public Text userName, requestSince;
        public Image userImage, userFlag;
        public Button acceptButton, rejectButton;

        public ItemView(Transform rootView)
        {
            userName = rootView.Find("Name&Elo").GetComponent<Text>();
            userImage = rootView.Find("Playermask/mask holder/image").GetComponent<Image>();
            userFlag = rootView.Find("flag").GetComponent<Image>();
            requestSince = rootView.Find("RequestSince").GetComponent<Text>();
            acceptButton = rootView.Find("Accept Button").GetComponent<Button>();
            rejectButton = rootView.Find("Decline Button").GetComponent<Button>();
        }
    }

    [Header("Scroll View Component")]
    [SerializeField] RectTransform preFeb;
    [SerializeField] ScrollRect scrollView;
    [SerializeField] RectTransform content;
    [Header("Popups")]
    [SerializeField] GameObject noRequest;

    /// <summary>
    /// Current user's id, set by FetchRequestData and sent with every accept and delete call, so
    /// those calls rely on a fetch having run first.
    /// </summary>
    string usid;
    UserProfile userProfile;
    /// <summary>
    /// The request that the pending accept or reject result applies to; the result methods read it
    /// to build the friend entry and to remove it from requestList.
    /// </summary>
    RequestsContent requestedContent;
    DisplayFriends displayFriends;
    List<ItemView> views;
    List<RequestsContent> requestList;

    /// <summary>
    /// Invoked when a row's photo has downloaded; Awake subscribes ImageDownloaded, which builds
    /// that row's ItemView.
    /// </summary>
    private delegate void ImageDownloadCallback(Sprite image, RequestsContent pojoObject, GameObject gameObject);
    ImageDownloadCallback callback;

    /// <summary>
    /// The lists are created here because Unity runs OnEnable right after Awake, and OnEnable
    /// already clears views and starts a fetch.
    /// </summary>
    void Awake()
    {
        // Resets the global tap guard that UserPicClicked checks, so a guard left set elsewhere
        // doesn't block photo taps here.
        GlobalData.Is_Prefeb_Clicked = false;
        views = new List<ItemView>();
        requestList = new List<RequestsContent>();
        displayFriends = FindObjectOfType<DisplayFriends>();
        userProfile = FindObjectOfType<UserProfile>();
        callback += ImageDownloaded;
        userProfile.SetRequestClosePopupCallBack(ClosePopupCallBack);
    }

    void OnEnable()
    {
        // Every activation, the first one included, clears the rows and starts a fresh server
        // fetch.
        ClosePopupCallBack();
    }

    /// <summary>
    /// Rebuilds every row from requestList. views is emptied here and refilled only as photos
    /// arrive, so it holds just the rows whose photo has finished.
    /// </summary>
    void ShowUserRequestData()
    {
        views.Clear();
        foreach (Transform child in content)
            Destroy(child.gameObject);

        // An empty list shows the no-requests popup and creates no rows.
        if (requestList.Count == 0)
        {
            noRequest.SetActive(true);
            return;
        }
        // Rows are created in list order, but each is filled whenever its own photo finishes, so
        // they can fill out of order.
        foreach (RequestsContent obj in requestList.ToArray())
        {
            GameObject go = Instantiate(preFeb.gameObject);
            go.transform.SetParent(content, false);
            StartCoroutine(ShowUserDetails(obj, go));
        }
    }

    /// <summary>
    /// Fills one row from a request and wires its three buttons; each listener captures pojoObject,
    /// so a tap acts on that row's own request.
    /// </summary>
    ItemView InitializeLeftItemView(GameObject viewGameObject, RequestsContent pojoObject, Sprite finalImage)
    {
        ItemView itemView = new ItemView(viewGameObject.transform);

        itemView.userName.text = pojoObject.req_name;
        // Keeps the date part before 'T' and splits it on '-'. For a month of "04", int.Parse
        // gives 4 and the label uses Constants.MONTHS[3], followed by date[0], the year. A
        // timestamp without two '-' parts throws here.
        string[] date = pojoObject.create_datetime.Split('T')[0].Split('-');
        itemView.requestSince.text = "Request since: " + Constants.MONTHS[int.Parse(date[1]) - 1] + " " + date[0];

        // Spaces are stripped to form the resource name, so "New Zealand" loads "Country
        // Flags/flag-of-NewZealand". The value "N.A" loads the Earth flag instead, and a name with
        // no matching sprite gives a null sprite.
        string country = pojoObject.req_country.Replace(" ", string.Empty);
        itemView.userFlag.sprite = Resources.Load<Sprite>("Country Flags/flag-of-" + (!country.Equals("N.A") ? country : "Earth"));

        itemView.userImage.sprite = finalImage;
        // The photo image must also carry a Button, or this line throws.
        itemView.userImage.GetComponent<Button>().onClick.AddListener
        (
            delegate {
                UserPicClicked(pojoObject.req_usid);
            }
        );

        itemView.acceptButton.onClick.AddListener
        (
            delegate {
                AcceptFriendRequestButtonTapped(pojoObject);
            }
        );

        itemView.rejectButton.onClick.AddListener
        (
            delegate {
                RejectFriendRequestButtonTapped(pojoObject);
            }
        );

        return itemView;
    }

    /// <summary>
    /// Downloads the requester's photo and makes a sprite from the whole texture, with its pivot at
    /// the bottom-left corner.
    /// </summary>
    IEnumerator ShowUserDetails(RequestsContent obj, GameObject go)
    {
        WWW www = new WWW(obj.req_photo);
        yield return www;
        Texture2D texture = www.texture;
        Sprite userProfilePic = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        www.Dispose();
        www = null;
        // A row destroyed by a refresh while its photo downloaded is skipped.
        if (go != null)
            callback(userProfilePic, obj, go);
    }

    /// <summary>
    /// A new ServerCommunication is made for each fetch, and its reply goes to
    /// FriendsRequestsDetails.
    /// </summary>
    void FetchRequestData()
    {
        ServerCommunication serverCommunication = new ServerCommunication();
        serverCommunication.SetFriendRequestListCallBack(FriendsRequestsDetails);
        // Take if from Login.
        if (GlobalData.IS_DEBUG)
        {
            // In debug mode a fixed test id is used in place of the stored user id.
            usid = "00000000-0000-4000-8000-000000000001";
            StartCoroutine(serverCommunication.GetUserFriendRequestListData(usid));
        }
        else
        {
            usid = Util.GetPreference(Constants.USER_ID);
            StartCoroutine(serverCommunication.GetUserFriendRequestListData(usid));
        }
    }

    /// <summary>
    /// A null reply shows the popup and keeps the previous requestList. Otherwise the list is
    /// replaced by the reply's entries, in reply order.
    /// </summary>
    void FriendsRequestsDetails(Requests objects)
    {
        if (objects == null)
        {
            noRequest.SetActive(true);
            return;
        }
        requestList.Clear();

        foreach (RequestsContent i in objects.adoopemessage)
            requestList.Add(i);
        ShowUserRequestData();
    }

    void ImageDownloaded(Sprite image, RequestsContent obj, GameObject instance)
    {
        views.Add(InitializeLeftItemView(instance, obj, image));
    }

    void AcceptFriendRequestResult(int result)
    {
        // Only FRIEND_REQUEST_ACCEPTED moves the request into the friends list; any other value
        // leaves both lists unchanged.
        if (result == FriendsRequestsMenu.FRIEND_REQUEST_ACCEPTED)
        {
            // The new friend entry copies the requester's fields, and both of its timestamps come
            // from the device's local clock rather than from the server.
            FriendsContent obj = new FriendsContent();
            obj.name = requestedContent.req_name;
            obj.usid = requestedContent.req_usid;
            obj.country = requestedContent.req_country;
            obj.photo = requestedContent.req_photo;
            obj.last_modified_datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            obj.create_datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            displayFriends.FriendList.Add(obj);
            displayFriends.ShowFriendData();

            requestList.Remove(requestedContent);
            // Rebuilding re-creates every remaining row and downloads each photo again.
            ShowUserRequestData();
        }
    }

    void RejectFriendRequestResult(int result)
    {
        // Any result other than FRIEND_REQUEST_REJECTED leaves the list and rows as they are.
        if (result == FriendsRequestsMenu.FRIEND_REQUEST_REJECTED)
        {
            requestList.Remove(requestedContent);
            ShowUserRequestData();
        }
    }

    void ClosePopupCallBack()
    {
        // Here Clear Friend Requests Details..
        views.Clear();
        // The rows vanish right away, but new ones appear only once the server replies to the
        // fetch.
        foreach (Transform child in content)
            Destroy(child.gameObject);
        FetchRequestData();
    }

    void UserPicClicked(string clickedUsid)
    {
        // Only the first tap is passed on until Is_Prefeb_Clicked is reset. The flag is a global
        // that GameHistoryList also sets and checks.
        if (!GlobalData.Is_Prefeb_Clicked)
        {
            GlobalData.Is_Prefeb_Clicked = true;
            userProfile.GetUserDetails(clickedUsid);
        }
    }

    void AcceptFriendRequestButtonTapped(RequestsContent val)
    {
        // Set again when the reply comes, so the result callback removes the request it answers
        // even after a tap on another one.
        requestedContent = val;
        ServerCommunication serverCommunication = new ServerCommunication();
        serverCommunication.SetAcceptFriendRequestCallBack(result => { requestedContent = val; AcceptFriendRequestResult(result); });
        // Sends the requester's id and the current user's usid.
        StartCoroutine(serverCommunication.AcceptFriendRequestStatusUpdate(val.req_usid, usid));
    }

    void RejectFriendRequestButtonTapped(RequestsContent val)
    {
        requestedContent = val;
        ServerCommunication serverCommunication = new ServerCommunication();
        // Uses the same pattern as the accept path: the lambda restores requestedContent before
        // the result is handled.
        serverCommunication.SetRejectFriendRequestCallBack(result => { requestedContent = val; RejectFriendRequestResult(result); });
        StartCoroutine(serverCommunication.DeleteFriendRequest(val.req_usid, usid));
    }
}
