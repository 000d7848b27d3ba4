/*
 * Checks the scene ad, an interstitial shown before a scene change, with its wait, cooldown and
 * skip rules, and checks the corner banner's events, tracking and state. Each test sets variables
 * with Settings, starts with StartCx, runs frames with Host.Step and counts log lines with Logged.
 */
using GoogleMobileAds.Api;
using LORDAVIO.Ads.API;
using LORDAVIO.Ads.Behaviours;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AdsTests : EngineTest
{
    static string Active { get { return SceneManager.GetActiveScene().name; } }

    [Fact]
    public void SceneAdIsShownAfterTheWaitAndTheSceneLoadsWhenItCloses()
    {
        Settings("cx_is_admob=int");
        StartCx("MainMenu");
        cxAds.PreloadSceneAd();
        Make<LoadSceneIn>("loader", null, l => { l.levelName = "Game"; l.loadInTime = 2; });
        // The scene is still MainMenu after 90 frames, and Game must follow within 20 more, after
        // the preloaded interstitial has been shown.
        Host.Step(90);
        Assert.Equal("MainMenu", Active);
        Assert.True(Host.StepUntil(() => Active == "Game", 20));
        Assert.Equal(1, Logged("interstitial shown int"));
        Assert.Equal(AdState.Unavailable, cxAds.GetRewardedSceneAdState());
    }

    [Fact]
    public void SceneAdIsSkippedWithoutAnAdAndInsideTheCooldown()
    {
        Settings("cx_is_admob=int cx_is_cooldown=30");
        StartCx("MainMenu");
        // Nothing has been preloaded, so no ad is shown, yet the scene still changes one frame
        // later.
        cxAds.ShowSceneAd("Game");
        Host.Step();
        Assert.Equal("Game", Active);
        cxAds.PreloadSceneAd();
        cxAds.ShowSceneAd("MainMenu");
        Host.Step();
        cxAds.PreloadSceneAd();
        // This call falls inside the 30-second cooldown, so the ad is skipped, but the scene still
        // loads.
        cxAds.ShowSceneAd("Game");
        Host.Step();
        Assert.Equal("Game", Active);
        Assert.Equal(1, Logged("interstitial shown"));
        // With false the ad is shown despite the cooldown, using the ad preloaded before the
        // skipped call.
        cxAds.ShowSceneAd("MainMenu", false);
        Host.Step();
        Assert.Equal(2, Logged("interstitial shown"));
        Assert.Equal("MainMenu", Active);
    }

    [Fact]
    public void CornerAdLoadsShowsTracksOnceAndClosesOnDestroy()
    {
        Settings("cx_ca_admob=corner");
        StartCx();
        var ad = Make<CornerAd>("corner");
        var events = new[] { Count(ad.OnLoad), Count(ad.OnLoadComplete), Count(ad.OnShow), Count(ad.OnFail) };
        Host.Step(2);
        ad.ShowAd();
        // By this point OnShow and the banner log both count two shows, yet the impression is
        // tracked only once.
        Assert.Equal(new[] { 1, 1, 2, 0 }, System.Array.ConvertAll(events, e => e()));
        Assert.Equal(2, Logged("banner shown corner"));
        Assert.Equal(1, Logged("impression admob 6"));
        Object.Destroy(ad.gameObject);
        Assert.Equal(AdState.NoAd, cxAds.GetLayoutAdState(LayoutAdType.CornerAd));
    }

    [Theory]
    [InlineData("", AdState.Unavailable)]
    [InlineData("cx_ca_admob=corner", AdState.NoAd)]
    public void CornerAdFailsWhenUnavailableOrWithoutFill(string variables, AdState state)
    {
        MobileAds.fill = false;
        Settings(variables);
        StartCx();
        var ad = Make<CornerAd>("corner", null, c => c.closeOnDestroy = false);
        var fail = Count(ad.OnFail);
        Host.Step(2);
        Assert.Equal(1, fail());
        // Without cx_ca_admob the corner ad is Unavailable, and with it but no fill it is NoAd;
        // either way OnFail fires once and nothing is tracked.
        Assert.Equal(state, cxAds.GetLayoutAdState(LayoutAdType.CornerAd));
        Assert.Equal(0, Logged("impression"));
    }
}
