/*
 * Shared string constants: scene names that scripts compare with the active scene name and pass to
 * SceneManager.LoadScene, keys for values saved and read through Util preferences, and a month
 * table. MONTHS is indexed by month number minus one, so a month field of 03 reads MONTHS[2],
 * "Mar". Matching is exact, so a changed value must still match the scene or stored key it is used
 * for.
 */
using UnityEngine;

public class Constants
{
    // ALL SCENE TYPES
    public static readonly string[] MONTHS = {"Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"};
    /// <summary>
    /// PREVIOUS_SCENE, GAME_HISTORY_OBJECT and GAME_HISTORY_VIEWER are saved together just before
    /// the game scene loads to replay a history entry.
    /// </summary>
    public static readonly string PREVIOUS_SCENE = "RenderFrom";
    public static readonly string USER_LOGGED_IN = "userLoginStatus";
    public static readonly string USER_DETAIL_OBJECT = "userDetailObject";
    public static readonly string USER_ID = "user_id";
    public static readonly string GAME_START_OBJECT = "GameStart";
    public static readonly string GAME_HISTORY_OBJECT = "History";
    public static readonly string GAME_HISTORY_VIEWER = "viewer";
    public static readonly string TIME_TYPE = "Time_Type";
    public static readonly string USER_REGISTERED = "userRegistered";
    public static readonly string IS_NEW_GAME_TAPPED = "newGame";
    public static readonly string IS_MENU_TAPPED = "menuButton";
    public static readonly string INVITE_MESSAGE = "invite_friends_msg";
    /// <summary>
    /// Scene names must match scenes in the build exactly, or LoadScene fails and the equality
    /// checks against the active scene never pass.
    /// </summary>
    public static readonly string LOGIN_SCENE = "LogInScene";
    public static readonly string WELCOME_SCENE = "WelcomeScene";
    public static readonly string MENU_SCENE = "MenuScene";
    public static readonly string GAME_RULES_SCENE = "GameRulesScene";
    public static readonly string GAME_SCENE = "GameScene";
    public static readonly string LEGAL_SCENE = "LegalScene";
    public static readonly string SEARCHING_SCENE = "SearchingScene";
    public static readonly string FRIEND_REQUEST_SCENE = "Friends&RequestsScene";
    public static readonly string VIDEO_ID = "video_id";

    public static readonly string AD_MOB_APP_ID = "admob_app_id";
    public static readonly string AD_MOB_320_50 = "admob_320x50";
    public static readonly string AD_MOB_320_250 = "admob_320x250";

    public static readonly string IN_MOBI_ACC_ID = "inmobi_account_id";
    public static readonly string IN_MOBI_320_50 = "inmobi_320x50";
    public static readonly string IN_MOBI_320_250 = "inmobi_320x250";
}
