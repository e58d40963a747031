using UnityEngine;

/// <summary>
/// Static flags shared across scenes; the click guards stop taps while a load is under way.
/// </summary>
internal class GlobalData {

    public static bool IS_PRODUCTION = true;
    public static bool IS_DEBUG = !IS_PRODUCTION;

    public static bool Is_Prefeb_Clicked = false;
    public static bool Is_GameHistory_Clicked = false;

    /// <summary>
    /// The one server setting, the environment variable GAME_SERVER_HOST: when present, it replaces
    /// the host in a server address the code names; when absent, the address stays as written.
    /// </summary>
    public static string ServerAddress(string address) {
        string host = System.Environment.GetEnvironmentVariable("GAME_SERVER_HOST");
        if (string.IsNullOrEmpty(host))
            return address;
        int start = address.Contains("://") ? address.IndexOf("://") + 3 : 0;
        int end = address.IndexOfAny(new[] { ':', '/', '?' }, start);
        return address.Substring(0, start) + host + (end < 0 ? string.Empty : address.Substring(end));
    }
}
