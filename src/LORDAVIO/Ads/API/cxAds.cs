/*
 * Static front end for ads: a single AdMob banner serves as the corner (layout) ad, and scene ads
 * are passed on to CoreX's experience-ad API. The corner banner's lifecycle runs through three
 * static fields. PreloadLayoutAd creates and loads the banner hidden, and its load callbacks set
 * the state to AdReady or NoAd. ShowLayoutAd reveals it only once it is ready, and CloseLayoutAd
 * destroys it so the next preload builds a fresh one.
 */
using CoreX;
using GoogleMobileAds.Api;
using UnityEngine;

namespace LORDAVIO.Ads.API
{
	public static class cxAds
	{
		private static AdState _cornerAdState = AdState.NoAd;
		private static BannerView _admobBanner = null;
		private static bool _showing = false;

		#region Corner Ads

		/// <summary>
		/// Called when the corner ad asset is to be initilized
		/// </summary>
		public static void PreloadLayoutAd(LayoutAdType type)
		{
			// Admob corner Ad
			string admobCornerAdId = CoreX.CxApi.Settings.GetVariable("cx_ca_admob", string.Empty);
			// An empty setting marks the corner ad Unavailable; a non-empty one with a banner
			// already built changes nothing, so repeated preloads never create a second banner.
			if (string.IsNullOrEmpty(admobCornerAdId)) {
				_cornerAdState = AdState.Unavailable;
			} else if (_admobBanner == null) {
				// The banner is a square a third of the screen wide, converted from pixels to
				// density-independent units (dpi / 160); Screen.width / 3 is integer division.
				// E.g. width 1080 at 480 dpi: factor 3, w = 360, so the AdSize is 120 x 120.
				float dpi = Screen.dpi / 160.0f;
				float w = Screen.width / 3;
				float h = w;

				int width = (int)(w / dpi);
				int height = (int)(h / dpi);

				var size = new AdSize(width, height);
				_admobBanner = new BannerView(admobCornerAdId, size, 0, 0);
				_admobBanner.OnAdFailedToLoad += (sender, args) => {
					_cornerAdState = AdState.NoAd;
				};
				_admobBanner.OnAdLoaded += (sender, args) => {
					_cornerAdState = AdState.AdReady;
				};
				_cornerAdState = AdState.Loading;
				var request = new AdRequest.Builder().Build();
				_admobBanner.LoadAd(request);
				// Hidden right after the request so the banner stays invisible until ShowLayoutAd
				// is called.
				_admobBanner.Hide();
			}
		}

		public static AdState GetLayoutAdState (LayoutAdType type)
		{
			return _cornerAdState;
		}

		static Coroutine StartCoroutine(System.Collections.IEnumerator r)
		{
			// A static class cannot run coroutines itself, so they are hosted on the behaviour
			// returned by InternalUtil.
			return LORDAVIO.Internal.InternalUtil.GetRuntimeBehaviour().StartCoroutine(r);
		}

		public static void ShowLayoutAd(LayoutAdType type)
		{
			if (_admobBanner != null && _cornerAdState == AdState.AdReady) {
				// _showing is cleared only by CloseLayoutAd, so repeated Show calls track one
				// impression per show cycle.
				if(!_showing)
				{
					CoreX.CxApi.Analytics.TrackAdImpression("admob", 6);
				}
				_showing = true;
				_admobBanner.Show();
			}
		}

		public static void CloseLayoutAd(LayoutAdType type)
		{
			if (_admobBanner != null) {
				_showing = false;
				_admobBanner.Hide ();
				// Destroying and nulling the banner lets the next PreloadLayoutAd build a new one.
				_admobBanner.Destroy ();
				_admobBanner = null;
				_cornerAdState = AdState.NoAd;
			}
		}
		#endregion


		#region Scene Ads
		public static void PreloadSceneAd(AdDisplayMode adDisplay = AdDisplayMode.Current)
		{
			// The cast maps AdDisplayMode to PrepareExperienceAdMode by underlying integer value.
			CoreX.CxApi.Ads.PrepareExperienceAd((PrepareExperienceAdMode)adDisplay);
		}

		/// <summary>
		/// Shows the scene ad.
		/// </summary>
		/// <param name="nextScene">Next scene.</param>
		/// <param name="useCooldown">Use cooldown.</param>
		public static void ShowSceneAd (string nextScene, bool useCooldown = true)
		{
			CoreX.CxApi.Ads.LoadExperienceAdAsync(nextScene, useCooldown);
		}

		public static void PreloadRewardedSceneAd(AdDisplayMode adDisplay = AdDisplayMode.Current)
		{
		}

		/// <summary>
		/// Shows the rewarded scene ad.
		/// </summary>
		/// <param name="nextScene">Next scene.</param>
		public static void ShowRewardedSceneAd (string nextScene)
		{
		}

		public static AdState GetRewardedSceneAdState ()
		{
			return AdState.Unavailable;
		}
		#endregion
	}
}
