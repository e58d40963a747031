// The host example's scene builders: what each scene of the game holds, made on the engine
// stand-in in place of Unity's scene files. Every serialized field gets an object of its type
// (Fill); the objects the code expects in a given shape are placed here by hand.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Registers a builder for every scene the game loads.
    /// </summary>
    public static void Register()
    {
        // Each scene name from Constants is paired with a builder that creates that scene's
        // objects; the login and welcome scenes hold just their single script object.
        Engine.RegisterScene(Constants.LOGIN_SCENE, () => Add<LogInScene>("LogInScene"));
        Engine.RegisterScene(Constants.WELCOME_SCENE, () => Add<WelcomeScene>("WelcomeScene"));
        Engine.RegisterScene(Constants.MENU_SCENE, BuildMenu);
        Engine.RegisterScene(Constants.SEARCHING_SCENE, BuildSearching);
        Engine.RegisterScene(Constants.GAME_SCENE, BuildGame);
        Engine.RegisterScene(Constants.FRIEND_REQUEST_SCENE, BuildFriends);
    }

    static void BuildMenu()
    {
        // MainPanel's menuPanel field gets a placeholder child that starts hidden, so the menu
        // shows only after OpenMenuPanel.
        Fill(Add<MainPanel>("MainPanel"), "menuPanel");
        MenuPanel menu = Add<MenuPanel>("MenuPanel");
        Set(menu, "rulesGameObject", Pages("Rules").gameObject);
        Set(menu, "legalGameObject", Pages("Legal").gameObject);
        Set(menu, "eloGameObject", Child(menu, "Elo", typeof(Animation)));
        Set(menu, "settings", Child(menu, "Settings", typeof(Animation)), false);
        // Fill runs after the Set calls because it only fills fields that are still null, so the
        // hand-built rules, legal, Elo and settings objects are kept.
        Fill(menu);
        BuildProfile();
        GameHistoryList history = Add<GameHistoryList>("GameHistoryList");
        Set(history, "historyStatus", Child(history, "historyStatus", typeof(Text)), false);
        Set(history, "prefab", HistoryRow().transform);
        Fill(history);
        Add<DalledorNotification>("DalledorNotification");
        Ads();
        Add<FacebookPopup>("FacebookPopup");
    }

    static void BuildSearching()
    {
        SearchForPlayer search = Add<SearchForPlayer>("SearchForPlayer");
        // The picture object carries both an Image and an Animator, and the field takes its Image.
        Set(search, "oppPlayerProfilePicture", Child(search, "oppPlayerProfilePicture", typeof(Image), typeof(Animator)).GetComponent<Image>());
        Set(search, "searchLoader", Child(search, "searchLoader", typeof(Animator)));
        Set(search, "playerFlag", Child(search, "playerFlag", typeof(Image)));
        Set(search, "oppPlayerFlag", Child(search, "oppPlayerFlag", typeof(Image)));
        // The two popup fields named here start inactive; any other serialized field that is still
        // empty gets an active placeholder.
        Fill(search, "serachFailedPopup", "internetPopup");
        Ads();
        Add<FacebookPopup>("FacebookPopup");
    }

    static void BuildGame()
    {
        CheckersBoard board = Add<CheckersBoard>("CheckersBoard");
        Set(board, "white", PiecePrefab("White Piece", Piece.PieceColors.White));
        Set(board, "black", PiecePrefab("Black Piece", Piece.PieceColors.Black));
        Set(board, "topPlayerMask", Child(board, "topPlayerMask", typeof(Button)));
        Set(board, "bottomPlayerMask", Child(board, "bottomPlayerMask", typeof(Button)));
        // 135 is the size of one square, the same step Program.Square uses. The board offset is
        // -3.5 squares (-472.5) across and the same less 10 pixels (-482.5) up, which matches
        // Square's centring.
        Set(board, "pieceOffset", new Vector3(135, 135, 0));
        Set(board, "boardOffset", new Vector3(-472.5f, -482.5f, 0));
        Fill(board);
        // Three children are tagged select, start and end, one per tag, each named after its tag,
        // such as select area.
        foreach (string tag in new[] { "select", "start", "end" })
        {
            Child(board, tag + " area").tag = tag;
        }

        GameSettings settings = Add<GameSettings>("GameSettings");
        Set(settings, "indexObject", Engine.Prefab(new GameObject("Move Index", typeof(Text))));
        Set(settings, "textObject", Engine.Prefab(new GameObject("Move Text", typeof(Text), typeof(TopBarMoves))));
        // Each side gets a flag image, a piece image and an auto-resign text, giving fields such
        // as topPlayerFlag and bottomAutoResign; the auto-resign texts start hidden.
        foreach (string side in new[] { "top", "bottom" })
        {
            Set(settings, side + "PlayerFlag", Child(settings, side + "PlayerFlag", typeof(Image)));
            Set(settings, side + "PieceImage", Child(settings, side + "PieceImage", typeof(Image)));
            Set(settings, side + "AutoResign", Child(settings, side + "AutoResign", typeof(Text)), false);
        }
        // The popup is built first so the ads can be attached to it, and it is hidden only
        // afterwards through Set.
        GameObject gameOver = Child(settings, "gameOverPopUp");
        Ads(gameOver);
        Set(settings, "gameOverPopUp", gameOver, false);
        Fill(settings, "connectingPopup", "topMenuButton", "disconnectErrorPopup");

        Fill(Add<GameUIButtonFunctions>("GameUIButtonFunctions"), "optionsPanel", "abortWindow");
        BuildProfile();
        Add<FacebookPopup>("FacebookPopup");
    }

    static void BuildFriends()
    {
        FriendsRequestsMenu menu = Add<FriendsRequestsMenu>("FriendsRequestsMenu");
        // Both pages sit under the menu and carry their display scripts; the requests page starts
        // hidden, so the friends page shows first.
        GameObject friends = Child(menu, "friendsPage", typeof(DisplayFriends));
        GameObject requests = Child(menu, "requestsPage", typeof(DisplayRequests));
        Set(menu, "friendsPage", friends);
        Set(menu, "requestsPage", requests, false);
        // Each display gets a row prefab in its preFeb field and a hidden placeholder for its
        // empty-list message.
        Set(friends.GetComponent<DisplayFriends>(), "preFeb", Row("Friend Row", "FriendsSince", "Challenge Button").transform);
        Fill(friends.GetComponent<DisplayFriends>(), "noFriends");
        Set(requests.GetComponent<DisplayRequests>(), "preFeb", Row("Request Row", "RequestSince", "Accept Button", "Decline Button").transform);
        Fill(requests.GetComponent<DisplayRequests>(), "noRequest");
        BuildProfile();
        Add<DalledorNotification>("DalledorNotification");
    }

    /// <summary>
    /// The profile popup, with its friend buttons, their popups and the games tab hidden.
    /// </summary>
    static void BuildProfile()
    {
        UserProfile profile = Add<UserProfile>("UserProfile");
        // The Animation goes on the profile object itself rather than on a child.
        Set(profile, "profilePopupAnimation", profile.gameObject.AddComponent<Animation>());
        Set(profile, "preFeb", HistoryRow().transform);
        // The friend buttons and popups, the games tab and the no-games message all start
        // inactive.
        Fill(profile, "addFriendButton", "acceptRequestButton", "cancelRequestButton", "unfriendButton", "addFriendPopup",
            "acceptRequestPopup", "cancelRequestPopup", "unfriendPopup", "playerGamesTab", "noGamePlayed");
    }

    /// <summary>
    /// A rules or legal popup: pages of text with their dots, forward and back buttons.
    /// </summary>
    static OtherMenus Pages(string name)
    {
        OtherMenus menu = Add<OtherMenus>(name);
        menu.gameObject.AddComponent<Animation>();
        // The texts container starts hidden; its three pages and the menu's three dots are made in
        // matching order, Page 1 with Dot 1.
        GameObject texts = Child(menu, "Texts");
        Set(menu, "texts", texts.transform, false);
        Set(menu, "rules", Enumerable.Range(1, 3).Select(i => (RectTransform)Child(texts.transform, "Page " + i, typeof(Text)).transform).ToArray());
        Set(menu, "dots", Enumerable.Range(1, 3).Select(i => Child(menu, "Dot " + i, typeof(Image)).GetComponent<Image>()).ToArray());
        Set(menu, "forwardButton", Child(menu, "forwardButton", typeof(Button)));
        Set(menu, "backButton", Child(menu, "backButton", typeof(Button)));
        return menu;
    }

    /// <summary>
    /// DisplayAds with its hidden fallback ad, which opens the Facebook page when tapped.
    /// </summary>
    static DisplayAds Ads(GameObject parent = null)
    {
        // Given a parent, DisplayAds goes on that object, as with the game-over popup; otherwise
        // it gets a root object of its own.
        DisplayAds ads = parent == null ? Add<DisplayAds>("DisplayAds") : parent.AddComponent<DisplayAds>();
        GameObject fallback = Child(ads, "Fallback Ad", typeof(Button));
        // FacebookPopup is looked up when the ad is tapped, not here, because BuildMenu and
        // BuildSearching add the popup only after Ads returns.
        fallback.GetComponent<Button>().onClick.AddListener(() => GameObject.FindObjectOfType<FacebookPopup>().FaceBookAdd());
        Set(ads, "adGameObject", fallback, false);
        return ads;
    }

    static GameObject PiecePrefab(string name, Piece.PieceColors color)
    {
        GameObject piece = new GameObject(name, typeof(Piece));
        piece.GetComponent<Piece>().pieceColor = color;
        return Engine.Prefab(piece);
    }

    /// <summary>
    /// A game history row: the opponent's name, flag, photo and result, tapped to replay.
    /// </summary>
    static GameObject HistoryRow()
    {
        GameObject row = Engine.Prefab(new GameObject("History Row", typeof(Button)));
        // Path creates the intermediate objects, so Playermask/mask holder/image gives three
        // nested objects with the Image and Button on the innermost.
        Path(row, "Name", typeof(Text));
        Path(row, "flag", typeof(Image));
        Path(row, "Playermask/mask holder/image", typeof(Image), typeof(Button));
        Path(row, "won image/won text", typeof(Text));
        return row;
    }

    /// <summary>
    /// A friend or request row: name, photo and flag, the date text and the row's buttons.
    /// </summary>
    static GameObject Row(string name, string date, params string[] buttons)
    {
        GameObject row = Engine.Prefab(new GameObject(name));
        Path(row, "Name&Elo", typeof(Text));
        Path(row, "Playermask/mask holder/image", typeof(Image), typeof(Button));
        Path(row, "flag", typeof(Image));
        Path(row, date, typeof(Text));
        foreach (string button in buttons)
        {
            Path(row, button, typeof(Button));
        }
        return row;
    }

    static T Add<T>(string name) where T : Component
    {
        // A new object made without a parent is a root of the scene, where Program.Find and
        // Program.Show start their walks.
        return new GameObject(name).AddComponent<T>();
    }

    static GameObject Child(Component parent, string name, params Type[] components)
    {
        GameObject child = new GameObject(name, components);
        // Passing false to SetParent keeps the child's local position rather than its world
        // position.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    static GameObject Path(GameObject root, string path, params Type[] components)
    {
        Transform parent = root.transform;
        string[] names = path.Split('/');
        for (int i = 0; i < names.Length - 1; i++)
        {
            // An existing child of that name is reused before a new one is made, so paths that
            // share a prefix share those objects; only the last name is always new, and only it
            // gets the components.
            parent = parent.Find(names[i]) ?? Child(parent, names[i]).transform;
        }
        return Child(parent, names[names.Length - 1], components);
    }

    static FieldInfo Field(Component component, string name)
    {
        // The lookup covers public and private instance fields; a name that is not found gives
        // null, which makes Set throw NullReferenceException.
        return component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    }

    /// <summary>
    /// An active value of false deactivates the value itself when it is a GameObject, or the object
    /// it belongs to when it is a Component.
    /// </summary>
    static void Set(Component component, string field, object value, bool active = true)
    {
        Field(component, field).SetValue(component, value);
        if (!active)
        {
            (value as GameObject ?? ((Component)value).gameObject).SetActive(false);
        }
    }

    /// <summary>
    /// Gives each serialized field still empty a child object of its type, named for the field;
    /// the fields named in hidden start inactive.
    /// </summary>
    static void Fill(Component component, params string[] hidden)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            // A field counts as serialized when it is public or marked SerializeField; arrays,
            // other types and fields already set are skipped.
            bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
            Type type = field.FieldType;
            if (!serialized || field.GetValue(component) != null || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
            {
                continue;
            }
            // GameObject and Transform fields get a plain child, since every object already has a
            // Transform. Other component types get a child carrying that component. For example, a
            // null [SerializeField] Text title becomes a child named title with a Text, and the
            // field is set to that Text.
            GameObject child = Child(component, field.Name, type == typeof(GameObject) || typeof(Transform).IsAssignableFrom(type) ? new Type[0] : new[] { type });
            // A field starts hidden only when its exact name appears in hidden.
            Set(component, field.Name, type == typeof(GameObject) ? child : typeof(Transform).IsAssignableFrom(type) ? child.transform : (object)child.GetComponent(type), !hidden.Contains(field.Name));
        }
    }
}
