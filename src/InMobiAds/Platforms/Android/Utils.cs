/*
 * Holds the fully qualified Java class names of the Android ad plugin's classes and listeners as
 * string constants; each must match the Java package and class exactly, since the compiler cannot
 * check them.
 */
namespace InMobiAds.Platforms.Android
{
    internal class Utils
    {
        public const string InMobiPluginClassName = "com.unity.inmobi.plugin.InMobiPlugin";
        public const string InMobiPluginDummyListener = "com.unity.inmobi.plugin.InMobiPluginDummyListener";
        public const string BannerAdClassName = "com.unity.inmobi.plugin.Banner";
        public const string BannerAdListenerClassName = "com.unity.inmobi.plugin.UnityBannerAdListener";
        public const string InterstitialAdClassName = "com.unity.inmobi.plugin.Interstitial";
        public const string InterstitialAdListenerClassName = "com.unity.inmobi.plugin.UnityInterstitialAdListener";
    }
}
