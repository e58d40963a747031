using UnityEngine;

/// <summary>
/// Static flags shared across scenes; the click guards stop taps while a load is under way.
/// </summary>
internal class GlobalData {

    public static bool IS_PRODUCTION = true;
    public static bool IS_DEBUG = !IS_PRODUCTION;

    public static bool Is_Prefeb_Clicked = false;
    public static bool Is_GameHistory_Clicked = false;
}
