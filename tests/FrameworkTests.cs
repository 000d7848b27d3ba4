/*
 * Checks the CoreX framework against the local server. It covers the app update checker's outcomes
 * and its reuse of a recent result, and the bundle scene loader's fetch order, local fallbacks,
 * failure handling and unloading. It also covers asset bundle CRC checks, caching, manifest
 * parsing and the settings API. Bundle files are served as short text bodies such as Level, after
 * which the Level scene is expected to be loadable. The app's version is 1.0, so an entry above it
 * is an update, and a min_version above it makes the update required.
 */
using System.IO;
using System.IO.Hashing;
using System.Text;
using CoreX;
using LORDAVIO.AppUpdates.Behaviours;
using LORDAVIO.AssetBundles.API;
using LORDAVIO.AssetBundles.Behaviours;
using LORDAVIO.Settings.API;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class FrameworkTests : EngineTest
{
    static string Active { get { return SceneManager.GetActiveScene().name; } }

    static string Version(string version, string extra = "")
    {
        // Extra attributes are appended raw, so callers pass ready-formed XML such as
        // min_version="1.5".
        return "<version version=\"" + version + "\" store_url=\"https://store/app\" " + extra + "/>";
    }

    AppUpdateChecker Checker(out System.Func<int>[] events)
    {
        var c = Make<AppUpdateChecker>("checker");
        // Counters run in the order completed, up to date, update available, update required,
        // failed, which every expected array below follows.
        events = new[] { Count(c.OnCompleted), Count(c.OnUpToDate), Count(c.OnUpdateAvailable), Count(c.OnUpdateRequired), Count(c.OnFailed) };
        return c;
    }

    static int[] Counts(System.Func<int>[] events)
    {
        return System.Array.ConvertAll(events, e => e());
    }

    [Fact]
    public void UpdateCheckReportsAnAvailableUpdateAndOpensItsStorePage()
    {
        Settings("", Version("1.1"));
        StartCx();
        System.Func<int>[] events;
        var checker = Checker(out events);
        Host.Step(60);
        // Version 1.1 against app 1.0 gives one completed and one update available.
        Assert.Equal(new[] { 1, 0, 1, 0, 0 }, Counts(events));
        checker.OpenStorePage();
        Assert.Equal(1, Logged("Application.OpenURL https://store/app"));
    }

    [Fact]
    public void UpdateCheckKeepsToItsProfileAndPlatformAndReusesItsStatusWithinTheInterval()
    {
        // A required result can come only from the 2.0 entry, the one with min_version 1.5. So the
        // flat and ios entries must be passed over, and the vr profile matches though written VR.
        Settings("", Version("2.0", "min_version=\"1.5\" platform=\"android\" profile=\"VR\"") + Version("1.0", "profile=\"flat\"") + Version("0.9", "platform=\"ios\""));
        StartCx();
        System.Func<int>[] events;
        var checker = Checker(out events);
        Host.Step(60);
        Assert.Equal(new[] { 1, 0, 0, 1, 0 }, Counts(events));
        Settings("", Version("1.0"));
        // Within the interval, the unforced check reports the earlier required status again
        // despite the new settings.
        checker.CheckForUpdates();
        Host.Step(60);
        Assert.Equal(new[] { 2, 0, 0, 2, 0 }, Counts(events));
        // Forcing reads the new settings, where 1.0 equals the app version, so it reports up to
        // date.
        checker.CheckForUpdates(true);
        Host.Step(60);
        Assert.Equal(new[] { 3, 1, 0, 2, 0 }, Counts(events));
        Assert.Equal(3, requests.Count);
    }

    [Fact]
    public void UpdateCheckFailsWithoutOnlineSettingsOrDownload()
    {
        // No settings.xml is served, so CxApi starts with online settings off and the first check
        // fails.
        StartCx();
        System.Func<int>[] events;
        var checker = Checker(out events);
        Host.Step(2);
        // With online settings on, the second check still fails because settings.xml is not
        // served, giving two failures and no completion.
        CxApi.Settings.BuildProfile.onlineSettings = true;
        checker.CheckForUpdates();
        Host.Step(60);
        Assert.Equal(new[] { 0, 0, 0, 0, 2 }, Counts(events));
    }

    [Fact]
    public void BundleSceneLoaderLoadsBundlesThenTheSceneAndUnloadsThemWithIt()
    {
        files["dep"] = "Shared";
        files["level"] = "Level";
        StartCx();
        var image = Make<Image>("progress");
        // Kept across the scene change so the progress bar can still be read after Level replaces
        // Game.
        Object.DontDestroyOnLoad(image.gameObject);
        var loader = Make<BundleSceneLoader>("loader", null, l =>
        {
            l.sceneName = "Level";
            l.bundleURL = "level";
            l.bundleDependeciesURL = new[] { "dep" };
            l.bindImageProgress = image;
        });
        Assert.True(Host.StepUntil(() => Active == "Level", 100));
        Host.Step(60);
        // Dependencies are fetched before the scene's own bundle.
        Assert.Equal(new[] { "dep", "level" }, requests);
        Assert.Equal(1f, image.fillAmount, 3);
        SceneManager.LoadScene("MainMenu");
        Host.Step();
        // Unity's bool conversion is false for a destroyed object. Once MainMenu loads, the loader
        // is gone and its bundles are unloaded, so Level is no longer loadable.
        Assert.False(loader);
        Assert.False(Application.CanStreamedLevelBeLoaded("Level"));
    }

    [Fact]
    public void BundleSceneLoaderTriesLocalFilesAndTheLocalScene()
    {
        files["level"] = "Level";
        // The dependency exists only locally and level only on the server, so firstTryLocalBundle
        // falls back to the server for level alone.
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "dep"), "Shared");
        StartCx("MainMenu", p => p.cacheWithVersion = 4);
        Make<BundleSceneLoader>("loader", null, l =>
        {
            l.sceneName = "Level";
            l.bundleURL = "level";
            l.bundleDependeciesURL = new[] { "dep" };
            l.firstTryLocalBundle = true;
        });
        Assert.True(Host.StepUntil(() => Active == "Level", 100));
        Assert.Equal(new[] { "level" }, requests);
        Assert.True(cxAssetBundles.IsBundleCached("level"));

        // Game is in the build, so firstTryLocalScene loads it with no new request.
        Make<BundleSceneLoader>("loader", null, l => { l.sceneName = "Game"; l.firstTryLocalScene = true; });
        Assert.True(Host.StepUntil(() => Active == "Game", 100));
        Assert.Single(requests);
    }

    [Fact]
    public void AFailedDependencyStopsTheLoadAndChecksForARequiredUpdate()
    {
        files["dep"] = "Shared";
        files["level"] = "Level";
        Settings("", Version("3.0", "min_version=\"2.0\""));
        StartCx();
        var loader = Make<BundleSceneLoader>("loader", null, l =>
        {
            l.sceneName = "Level";
            l.bundleURL = "level";
            // Missing is not served, so its 404 stops the chain before level, listed after it, is
            // requested.
            l.bundleDependeciesURL = new[] { "dep", "missing", "level" };
            // The failure triggers an update check, and min_version 2.0 above 1.0 makes it report
            // required.
            l.checkAppUpdateOnFail = true;
        });
        var failed = Count(loader.OnFailed);
        var required = Count(loader.OnAppUpdateRequired);
        Host.Step(100);
        Assert.Equal(1, failed());
        Assert.Equal(1, required());
        Assert.DoesNotContain("level", requests);
        Assert.Equal("Game", Active);
    }

    [Fact]
    public void RemoteBundlesAreCheckedAgainstTheirCrcAndCachedByVersion()
    {
        files["level"] = "Level";
        uint crc = Crc32.HashToUInt32(Encoding.UTF8.GetBytes("Level"));
        StartCx("Game", p => p.cacheWithVersion = 2);
        string error = null;
        AssetBundle bundle = null;
        // A CRC one above the body's real CRC-32 makes the load fail with an error and no bundle.
        cxAssetBundles.LoadRemoteBundle("level", crc + 1, b => bundle = b, e => error = e);
        Host.Step(2);
        Assert.Null(bundle);
        Assert.NotNull(error);
        // The relative name resolves against assetBundleServerURL, and the cache key is the full
        // URL, as the next check shows.
        cxAssetBundles.LoadRemoteBundle("level", crc, b => bundle = b);
        Host.Step(2);
        Assert.True(Application.CanStreamedLevelBeLoaded("Level"));
        Assert.True(cxAssetBundles.IsBundleCached(url + "level"));
        // Loading the same URL again makes no request, since the count stays at two, and ends in
        // an error starting "Error loading bundle".
        cxAssetBundles.LoadRemoteBundle(url + "level", b => { }, e => error = e);
        Host.Step(2);
        Assert.StartsWith("Error loading bundle", error);
        Assert.Equal(2, requests.Count);
        cxAssetBundles.ClearCache();
        Assert.False(cxAssetBundles.IsBundleCached("level"));
    }

    [Fact]
    public void BundleInfoComesFromTheManifestAndALocalBundleMustExist()
    {
        // The CRC line is read from the manifest; the second manifest has none, so parsing fails.
        files["level.manifest"] = "ManifestFileVersion: 0\nCRC: 12345\nHashes:\n";
        files["nocrc.manifest"] = "ManifestFileVersion: 0\n";
        StartCx();
        RemoteBundleInfo info = null;
        string noCrc = null, noFile = null;
        cxAssetBundles.LoadRemoteBundleInfo("level", i => info = i);
        cxAssetBundles.LoadRemoteBundleInfo("nocrc", i => { }, e => noCrc = e);
        cxAssetBundles.LoadLocalBundle("missing.bundle", b => { }, e => noFile = e);
        Host.Step(2);
        Assert.Equal(12345u, info.crc);
        // The url is the server URL plus the bundle name, without the .manifest suffix.
        Assert.Equal(url + "level", info.url);
        Assert.Equal("Failed to parse CRC", noCrc);
        Assert.Equal("Failed to load local asset bundle", noFile);
    }

    [Fact]
    public void SettingsApiReadsTheProfileTheAppAndTheVariables()
    {
        Settings("greeting=hello");
        StartCx("Game", p => { p.targetAppstore = TargetAppstore.Oculus; p.buildFlags = new[] { "vr" }; });
        // Profile and app values are read through static properties, flags and variables through
        // an instance.
        var settings = new cxSettings();
        Assert.Equal(TargetAppstore.Oculus, cxSettings.targetAppstore);
        Assert.Equal("1.0", cxSettings.appVersion);
        Assert.Equal("com.example.game", cxSettings.appID);
        Assert.Equal(DeviceClass.Handheld, cxSettings.deviceType);
        Assert.True(settings.HasBuildFlag("vr"));
        Assert.False(settings.HasBuildFlag("flat"));
        Assert.Equal("hello", settings.GetVariable("greeting"));
        // A missing variable gives an empty string, or the default passed in.
        Assert.Equal("", settings.GetVariable("missing"));
        Assert.Equal("none", settings.GetVariable("missing", "none"));
    }
}
