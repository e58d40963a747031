/*
 * Defines the contract for a banner ad client. The caller creates a banner for a placement with a
 * size and a position, sets keywords and refresh options, then calls LoadAd. Load results,
 * display, dismissal, interaction, leaving the app and reward completion come back through the
 * events, and DestroyBannerAd ends the banner.
 */
using System;

using UnityEngine;

using InMobiAds.Api;

namespace InMobiAds.Common
{
    internal interface IBannerAdClient {

		event EventHandler<EventArgs> OnAdLoadSucceeded;
		event EventHandler<AdLoadFailedEventArgs> OnAdLoadFailed;
		event EventHandler<EventArgs> OnAdDisplayed;
		event EventHandler<EventArgs> OnAdDismissed;
		event EventHandler<AdInteractionEventArgs> OnAdInteraction;
		event EventHandler<EventArgs> OnUserLeftApplication;
		event EventHandler<AdRewardActionCompletedEventArgs> OnAdRewardActionCompleted;

		/// <summary>
		/// Position is passed as a plain int, not as InMobiAdPosition.
		/// </summary>
		void CreateBannerAd (string placementId, int width, int height, int position);
		void SetKeywords (string keywords);
		void SetEnableAutoRefresh (bool flag);
		void SetRefreshInterval (int interval);
		void LoadAd ();
		void DestroyBannerAd ();
    }
}
