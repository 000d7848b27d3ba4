using System;
using System.Linq;
using System.Reflection;
using Admix.AdmixCore;
using HeavyDutyInspector;
using LORDAVIO.Ads.Behaviours;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using Xunit;

public class BillboardTests : EngineTest
{
    /// <summary>
    /// Each Billboard call overwrites these, so they refer to the last billboard built.
    /// </summary>
    AdvirObject image, video;
    Button click;

    /// <summary>A billboard with its placements and all five providers, as the game's scenes hold it.</summary>
    BillboardAd Billboard(Action<BillboardAd> setup = null)
    {
        return Make<BillboardAd>("billboard", null, b =>
        {
            var providers = new GameObject("Providers").transform;
            providers.SetParent(b.transform);
            b.loadingOverlay = new GameObject("loading").transform;
            b.adLabelOverlay = new GameObject("label").transform;
            image = Make<AdvirObject>("admix image", null, null, false);
            video = Make<AdvirObject>("admix video", null, null, false);
            b.adMixImage = image.gameObject.AddComponent<advirRequest>();
            b.adMixVideo = video.gameObject.AddComponent<advirRequest>();
            b.adverty = Make<Adverty.Unit>("adverty", null, null, false);
            Make<AdMixBillboard>("admix", providers, null, false);
            Make<AdMixBillboard>("admixvid", providers, p => p.video = true, false);
            Make<AdvertyBillboard>("adverty", providers, null, false);
            var anzu = Make<AnzuBillboard>("anzu", providers, null, false);
            click = new GameObject("click", typeof(RectTransform)).AddComponent<Button>();
            anzu.gameObject.AddComponent<AnzuBillboardTexture>().clickButton = click;
            // The plane is a template: a filled OmniVirt ad puts a clone named plane(Clone) under
            // the provider, as the OmniVirt test checks.
            Make<OmniVirtBillboard>("omnivirt", providers, p => p.renderPlane = new GameObject("plane"), false);
            if (setup != null) setup(b);
        });
    }

    [Fact]
    public void BillboardLoadsTheHighestCpmProviderAndShowsItsLabel()
    {
        XRSettings.loadedDeviceName = "Oculus";
        StartCx();
        var b = Billboard();
        var ready = Count(b.OnAdReady);
        Host.Step(3);
        Assert.Equal(1, ready());
        Assert.Equal(1, Logged("impression admixvid 7"));
        Assert.False(b.loadingOverlay.gameObject.activeSelf);
        Assert.True(b.adLabelOverlay.gameObject.activeSelf);
    }

    [Fact]
    public void ProvidersAreTriedByCpmInTheirRangeUntilOneFills()
    {
        anzu.AnimatedTexture.fill = false;
        Settings("cx_anzu_cpmlow=30 cx_anzu_cpmhigh=31 cx_omnivirt_cpm=25");
        StartCx("Game", p => { p.anzuAppKey = "key"; p.omnivirtBillboard = "7"; });
        Billboard();
        Host.Step(3);
        var tried = Host.log.Where(l => l.StartsWith("Loading...")).ToArray();
        // Anzu's range of 30 to 31 ranks it above OmniVirt's 25, so Anzu is tried first; it gets
        // no fill, so OmniVirt comes next and fills.
        Assert.Equal(new[] { "Loading... anzu", "Loading... omnivirt" }, tried.Take(2));
        Assert.Equal(1, Logged("impression omnivirt 7"));
        var plane = GameObject.FindObjectsOfType<Transform>().Single(t => t.name == "plane(Clone)");
        Assert.Equal("omnivirt", plane.parent.name);
        Assert.Equal(5f, plane.localScale.x);
        bool again = false;
        // No frame runs between the call and the check, so a provider that already holds an ad
        // reports success to its callback at once.
        plane.parent.GetComponent<OmniVirtBillboard>().LoadAd(ok => again = ok);
        Assert.True(again);
    }

    [Fact]
    public void ProvidersWithoutVrDeviceOrSettingsAreLeftOutAndTheBillboardFails()
    {
        StartCx("Game", p => p.omnivirtBillboard = "seven");
        var b = Billboard();
        var failed = Count(b.OnAdFailed);
        Host.Step(3);
        Assert.Equal(1, failed());
        // With no XR device name, no Anzu key and a non-numeric OmniVirt setting, only the AdMix
        // and Adverty providers are tried, in this order, and none of them fills.
        Assert.Equal(new[] { "Loading... admixvid", "Loading... admix", "Loading... adverty" }, Host.log.Where(l => l.StartsWith("Loading...")));
        Assert.Equal(0, Logged("impression"));
        Assert.False(b.loadingOverlay.gameObject.activeSelf);
    }

    [Fact]
    public void AdMixVideoNeedsAllowVideoAndAnEmptyPlacementTagFails()
    {
        XRSettings.loadedDeviceName = "Oculus";
        StartCx();
        // Without allowVideo the AdMix video provider is never tried, and the AdMix image provider
        // shows instead.
        Billboard(b => b.allowVideo = false);
        Host.Step(3);
        Assert.Equal(0, Logged("Loading... admixvid"));
        Assert.Equal(1, Logged("impression admix 7"));

        // An empty placement tag makes the billboard fail and log an error.
        var empty = Billboard(b => b.placementTag = "");
        var failed = Count(empty.OnAdFailed);
        Host.Step(3);
        Assert.Equal(1, failed());
        Assert.Equal(1, Logged("Error: Billboard Placement not set"));
    }

    [Fact]
    public void AdvertyActivatesItsUnitThroughTheGamesWebRequestWithoutLabel()
    {
        XRSettings.loadedDeviceName = "Oculus";
        files["creative.png"] = "png";
        Adverty.Unit.creativeURL = url + "creative.png";
        StartCx();
        var b = Billboard();
        // Both AdMix objects of this billboard refuse to fill, so Adverty is reached; requests
        // then shows that its creative was fetched from the served files.
        image.fill = video.fill = false;
        var ready = Count(b.OnAdReady);
        Host.Step(5);
        Assert.Equal(1, ready());
        Assert.Equal(1, Logged("impression adverty 7"));
        Assert.False(b.adLabelOverlay.gameObject.activeSelf);
        Assert.Contains("creative.png", requests);
    }

    [Fact]
    public void AnzuPlaysOnItsChannelAndShowsAClickButton()
    {
        anzu.AnimatedTexture.clickable = true;
        StartCx("Game", p => p.anzuAppKey = "key");
        var b = Billboard();
        Host.Step(10);
        Assert.Equal(1, Logged("impression anzu 7"));
        Assert.Equal(1, Logged("[anzu] request GameVI tags billboard"));
        // A clickable Anzu creative turns the click button on at full scale, and a click reports
        // an interaction on the same channel.
        Assert.True(click.gameObject.activeSelf);
        Assert.Equal(1f, click.transform.localScale.x);
        UnityEngine.Object.FindObjectOfType<AnzuBillboardTexture>().OnClick();
        Assert.Equal(1, Logged("[anzu] interact GameVI"));
    }

    [Fact]
    public void BillboardWaitsForItsDelayOrForTheCameraToComeNear()
    {
        XRSettings.loadedDeviceName = "Oculus";
        StartCx();
        Billboard(b => { b.showMode = ShowBillboard.Delay; b.delay = 2; });
        Host.Step(90);
        Assert.Equal(0, Logged("impression"));
        // The 2-second delay has not passed after 90 frames, but it has within 20 more.
        Host.Step(20);
        Assert.Equal(1, Logged("impression"));

        var camera = Make<Camera>("camera", null, c => c.transform.position = new Vector3(0, 0, 100));
        var near = Billboard(b => { b.showMode = ShowBillboard.Distance; b.distance = 50; });
        Host.Step(10);
        Assert.Equal(1, Logged("impression"));
        // The billboard stands at the origin. At z 100 the camera is beyond the distance of 50; at
        // z 40 it is inside it, so the ad loads.
        camera.transform.position = new Vector3(0, 0, 40);
        Host.Step(3);
        Assert.Equal(2, Logged("impression"));
    }

    [Fact]
    public void WaitBillboardAdsIsReadyWhenAllAreDoneOrAtItsTimeOut()
    {
        XRSettings.loadedDeviceName = "Oculus";
        StartCx();
        Billboard();
        Billboard(b => b.placementTag = "");
        var wait = Make<WaitBillboardAds>("wait");
        var ready = Count(wait.OnReady);
        // The filled billboard and the failing billboard both count as done, so the wait becomes
        // ready once.
        Host.Step(4);
        Assert.Equal(1, ready());

        Make<Camera>("camera", null, c => c.transform.position = new Vector3(0, 0, 1000));
        var far = Billboard(b => b.showMode = ShowBillboard.Distance);
        wait = Make<WaitBillboardAds>("wait", null, w => { w.billboards = new[] { far }; w.timeOut = 3; });
        ready = Count(wait.OnReady);
        // The far billboard never comes near enough to load, so only the 3-second time-out makes
        // the wait ready: not after 140 frames, but within 20 more.
        Host.Step(140);
        Assert.Equal(0, ready());
        Host.Step(20);
        Assert.Equal(1, ready());
    }

    [Fact]
    public void QuickAlignPlacesTheExternalPlacementsAndFinalizeDisablesThem()
    {
        StartCx();
        var b = Billboard(x => x.showMode = ShowBillboard.Distance);
        b.transform.position = new Vector3(1, 2, 3);
        Action<string> press = label =>
        {
            // Finds the field whose ButtonAttribute has this label, then calls the non-public
            // instance method that the attribute names.
            var button = typeof(BillboardAd).GetFields().SelectMany(f => f.GetCustomAttributes<ButtonAttribute>()).Single(a => a.buttonText == label);
            typeof(BillboardAd).GetMethod(button.methodName, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b, null);
        };
        press("Quick Align");
        // With the billboard at (1, 2, 3), Adverty takes its z of 3 and is turned 180 degrees
        // about y, and AdMix video takes its height of 2.
        Assert.Equal(3f, b.adverty.transform.position.z);
        Assert.Equal(180f, b.adverty.transform.localEulerAngles.y);
        Assert.Equal(2f, b.adMixVideo.transform.position.y);
        Assert.True(b.adMixImage.gameObject.activeSelf && b.adverty.gameObject.activeSelf);
        press("Finalize");
        Assert.False(b.adMixImage.gameObject.activeSelf || b.adMixVideo.gameObject.activeSelf || b.adverty.gameObject.activeSelf);
    }
}
