/*
 * Declares the ad state, layout ad type and display mode enums.
 */
namespace LORDAVIO.Ads.API
{
	public enum AdState { NoAd, Unavailable, Loading, AdReady }

	public enum LayoutAdType { CornerAd }

	public enum AdDisplayMode { Current }
}
