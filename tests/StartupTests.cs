/*
 * Runs the startup path from the Init scene, with InitData added on load, until MainMenu is
 * active. It then checks the starting cash, the platform event, the settings request and the wait
 * for an interstitial ad, including across a second session.
 */
using CoreX;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using Xunit;

public class StartupTests : EngineTest
{
    void StartInit()
    {
        // Subscribed before StartCx's handler, so InitData is made before CxApi when Init loads.
        SceneManager.sceneLoaded += (s, m) =>
        {
            if (s.name == "Init") Make<InitData>("InitData");
        };
        StartCx("Init");
        // On timeout, the whole host log becomes the failure message.
        Assert.True(Host.StepUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 1000), string.Join("\n", Host.log));
    }

    [Fact]
    public void StartUpStoresCashTracksPlatformAndLoadsMainMenu()
    {
        XRSettings.loadedDeviceName = "Oculus";
        Settings("wait_for_interstitial=false");
        StartInit();
        Assert.Equal(5000, PlayerPrefs.GetInt("Currency"));
        Assert.Equal(1, Logged("event platform-oculus"));
        Assert.StartsWith("settings.xml", requests[0]);
        Assert.DoesNotContain("@@rnd@@", requests[0]);
    }

    [Fact]
    public void StartingCashIsGrantedOnTheFirstSessionOnly()
    {
        StartInit();
        PlayerPrefs.SetInt("Currency", 42);
        var data = Application.persistentDataPath;
        // For a second session the host resets but keeps the first session's data path, so the
        // saved 42 remains and no cash is granted.
        Host.Reset();
        Application.persistentDataPath = data;
        Host.scenes.AddRange(new[] { "Init", "MainMenu" });
        StartInit();
        Assert.Equal(42, PlayerPrefs.GetInt("Currency"));
        Assert.False(CxApi.IsFirstSession());
    }

    [Fact]
    public void InterstitialWaitGivesUpAfterTenSecondsAndIsSkippedInVR()
    {
        // With waiting on, startup holds for the interstitial until it gives up at about ten
        // seconds of game time, with the ad still loading.
        MobileAds.fill = null;
        Settings("wait_for_interstitial=true cx_is_admob=int-unit");
        StartInit();
        Assert.InRange(Time.time, 10f, 10.5f);
        Assert.True(CxApi.Ads.IsLoadingAd());

        Host.Reset();
        // With XR enabled, the wait is skipped and MainMenu arrives within the first second.
        XRSettings.enabled = true;
        Host.scenes.AddRange(new[] { "Init", "MainMenu" });
        StartInit();
        Assert.True(Time.time < 1f);
    }
}
