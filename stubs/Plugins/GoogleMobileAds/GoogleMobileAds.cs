// Stand-in for the Google Mobile Ads SDK (AdMob): banners and interstitials. The ad service is not
// rebuilt: a request is answered with the fill that the host sets in MobileAds.fill (null: the
// request never answers).
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static bool? fill = true;
    }

    public class AdSize
    {
        public AdSize(int width, int height)
        {
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public abstract class AdView
    {
        protected string adUnitId;
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<EventArgs> OnAdFailedToLoad;

        public bool IsLoaded()
        {
            return loaded;
        }

        protected bool loaded;

        public void LoadAd(AdRequest request)
        {
            Debug.Log("[admob] load " + adUnitId);
            if (MobileAds.fill == true)
            {
                loaded = true;
                if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
            }
            else if (MobileAds.fill == false && OnAdFailedToLoad != null)
            {
                OnAdFailedToLoad(this, EventArgs.Empty);
            }
        }

        public void Destroy()
        {
            loaded = false;
        }
    }

    public class BannerView : AdView
    {
        public BannerView(string adUnitId, AdSize adSize, int x, int y)
        {
            this.adUnitId = adUnitId;
        }

        public void Show()
        {
            Debug.Log("[admob] banner shown " + adUnitId);
        }

        public void Hide()
        {
        }
    }

    public class InterstitialAd : AdView
    {
        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        /// <summary>The player closes the ad at once.</summary>
        public void Show()
        {
            Debug.Log("[admob] interstitial shown " + adUnitId);
            if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
        }
    }
}
