/*
 * Shows an InMobi banner whose size depends on the active scene and the screen size, and toggles a
 * fallback object by the load result. Awake sets up the plugin and requests one banner; the load
 * events then decide whether adGameObject is visible, and OnDestroy releases the banner.
 */
using UnityEngine;
using InMobiAds.Api;
using UnityEngine.SceneManagement;

public class DisplayAds : MonoBehaviour
{
    private BannerAd bannerAd;
    [SerializeField] private GameObject adGameObject;

    public void Awake()
    {
        InitializeInMobiAds();
    }

    public void OnDestroy()
    {
        if (bannerAd != null)
        {
            bannerAd.DestroyAd();
        }
        bannerAd = null;
    }

    private void InitializeInMobiAds()
    {
        InMobiPlugin ad = new InMobiPlugin(Util.GetPreference(Constants.IN_MOBI_ACC_ID));
        ad.SetLogLevel("Debug");
        ad.SetAge(23);
        RequestBanner();
    }

    private void RequestBanner()
    {
        string placementId = Util.GetPreference(Constants.IN_MOBI_320_50);
        string sceneName = SceneManager.GetActiveScene().name;
        // In the game scene an ad is only shown once the game is over, as a 300x250 rectangle;
        // during play no banner is made and no load handlers are attached.
        if (sceneName.Equals(Constants.GAME_SCENE))
        {
            GameSettings gameSetting = FindObjectOfType<GameSettings>();
            if (gameSetting.IsGameOver)
            {
                bannerAd = new BannerAd(placementId, 300, 250, AdSize.b300x250PrimaryRectangle);
            }
            else
            {
                return;
            }
        }
        else if (Util.GetDeviceDiagonalSizeInInches() < 6.5f)
        {
            // Outside the game scene, screens under 6.5 inches diagonal get a 320x50 banner and
            // larger ones 728x90; in both cases the searching scene uses a different AdSize than
            // other scenes.
            bannerAd = new BannerAd(placementId, 320, 50, sceneName.Equals(Constants.SEARCHING_SCENE) ? AdSize.b320x50Banner : AdSize.b320x50MediumBanner);
        }
        else
        {
            bannerAd = new BannerAd(placementId, 728, 90, sceneName.Equals(Constants.SEARCHING_SCENE) ? AdSize.b320x50Banner : AdSize.b320x50MediumBanner);
        }
        
        bannerAd.OnAdLoadSucceeded += HandleOnAdLoadSucceeded;
        bannerAd.OnAdLoadFailed += HandleAdLoadFailed;
        bannerAd.LoadAd();
    }

    public void HandleOnAdLoadSucceeded(object sender, System.EventArgs args)
    {
        // A loaded ad hides adGameObject; a failed load shows it instead.
        adGameObject.SetActive(false);
        Util.ShowLogs("HandleOnAdLoadSucceded event received");
    }

    public void HandleAdLoadFailed(object sender, AdLoadFailedEventArgs args)
    {
        adGameObject.SetActive(true);
        Util.ShowLogs("HandleAdLoadFailed event received with message: "
                           + args.Error);
    }
}
