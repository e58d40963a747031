// Stand-in for the InMobi ads plug-in's API (InMobiAds.Api), compiled into the game beside
// src/InMobiAds. There is no ad network here: LoadAd prints the request and reports no fill.
using System;

namespace InMobiAds.Api
{
    public enum AdSize { b320x50Banner, b320x50MediumBanner, b300x250PrimaryRectangle }

    public class AdLoadFailedEventArgs : EventArgs
    {
        public string Error { get; set; }
    }

    public class AdInteractionEventArgs : EventArgs { }

    public class AdRewardActionCompletedEventArgs : EventArgs { }

    public class InMobiPlugin
    {
        public InMobiPlugin(string accountId)
        {
            Console.WriteLine("InMobi init account " + accountId);
        }

        public void SetLogLevel(string logLevel) { }

        public void SetAge(int age) { }
    }

    public class BannerAd
    {
        private readonly string request;

        public event EventHandler<EventArgs> OnAdLoadSucceeded;
        public event EventHandler<AdLoadFailedEventArgs> OnAdLoadFailed;

        public BannerAd(string placementId, int width, int height, AdSize adSize)
        {
            request = placementId + " " + width + "x" + height + " " + adSize;
        }

        public void LoadAd()
        {
            Console.WriteLine("InMobi LoadAd " + request);
            OnAdLoadFailed?.Invoke(this, new AdLoadFailedEventArgs { Error = "No fill" });
        }

        public void DestroyAd()
        {
            Console.WriteLine("InMobi DestroyAd " + request);
        }
    }
}
