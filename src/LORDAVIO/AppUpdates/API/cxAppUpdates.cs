/*
 * Checks for app updates against an online settings XML document named in the build profile.
 * CheckForUpdates starts _CheckVersion on a runtime behaviour. _CheckVersion downloads the
 * document, and ParseVersionInfo compares the matching version entries with the running app
 * version. The result is kept in static state that is shared by all callers: the latest status,
 * the time of the last check and a store URL for OpenStorePage. A check resets the status to
 * Unknown when it starts, so reading latestUpdateStatus during a download gives Unknown.
 */
using LORDAVIO.Internal;
using CoreX;
using System;
using System.Collections;
using System.Xml.Linq;
using UnityEngine;

namespace LORDAVIO.AppUpdates.API
{
    public static class cxAppUpdates
    {
        private static DateTime _lastCheck = DateTime.MinValue;
        private static UpdateStatus _latestUpdateStatus = UpdateStatus.Unknown;
        /// <summary>
        /// Stays empty until a matching version entry is parsed; until then OpenStorePage does
        /// nothing.
        /// </summary>
        private static string _storeURL = string.Empty;

        public static UpdateStatus latestUpdateStatus
        {
            get{ return _latestUpdateStatus; }
        }

        public static DateTime lastCheck
        {
            get{ return _lastCheck; }
        }

        public static void CheckForUpdates(System.Action<UpdateStatus> checkCompleted, System.Action<string> checkFailed)
        {
            var b = InternalUtil.GetRuntimeBehaviour();
            // The wrappers let callers pass null callbacks, since _CheckVersion invokes its
            // callbacks without checking them.
            b.StartCoroutine(_CheckVersion(ok =>
            {
                if (checkCompleted != null) checkCompleted(ok);
            }, fail =>
            {
                if (checkFailed != null) checkFailed(fail);
            }));
        }

        public static void OpenStorePage()
        {
            if (!string.IsNullOrEmpty(_storeURL))
            {
                Application.OpenURL(_storeURL);
            }
        }


        private static IEnumerator _CheckVersion(System.Action<UpdateStatus> checkCompleted, System.Action<string> checkFailed)
        {
            _latestUpdateStatus = UpdateStatus.Unknown;
            // The time is recorded when the check starts, whether or not it succeeds.
            _lastCheck = DateTime.Now;
            var bp = CxApi.Settings.BuildProfile;
            bool completed = false;
            if (bp != null && bp.onlineSettings)
            {
                string url = bp.onlineSettingsURL;
                if (!string.IsNullOrEmpty(url))
                {
                    // Every "@@rnd@@" token is replaced with a random number from 0 to
                    // int.MaxValue - 1, so repeated requests use different URLs.
                    url = url.Replace("@@rnd@@", string.Empty + UnityEngine.Random.Range(0, int.MaxValue));
                    var www = new WWW(url);
                    // The request is polled once per second, so even a fast response waits at
                    // least one second.
                    while (!www.isDone)
                        yield return new WaitForSeconds(1);
                    if (!string.IsNullOrEmpty(www.error))
                    {
                        www.Dispose();
                    }
                    else
                    {
                        ParseVersionInfo(www.text);
                        // Any successful download counts as completed, even an empty or invalid
                        // document; the status then stays Unknown and is still passed to
                        // checkCompleted.
                        completed = true;
                        www.Dispose();
                    }
                }
            }
            if (completed)
            {
                checkCompleted(latestUpdateStatus);
            }
            else
            {
                // The failure message tells a missing configuration apart from a download error.
                if (bp == null || !bp.onlineSettings || string.IsNullOrEmpty(bp.onlineSettingsURL))
                {
                    checkFailed("Version checking requires valid online settings configured in the BuildProfile");
                }
                else
                {
                    checkFailed("Failed to load online version info");
                }
            }
        }

        /// <summary>
        /// Reads the string from right to left. Each digit adds digit times its place within the
        /// component (rm) times the component weight (mult). Each dot multiplies the weight by
        /// 1000. Other characters are skipped. For example, "1.2.3" gives 3 + 2*1000 + 1*1000000 =
        /// 1002003. Ordering holds only while each component stays at or below 999. Versions with
        /// many components can go past the int range.
        /// </summary>
        private static int ConvertToNumericVersion(string v)
        {
            int numericVersion = 0;
            int mult = 1;
            int rm = 1;
            for (int i = v.Length - 1; i >= 0; i--)
            {
                var c = v[i];
                if (IsNumeric(c))
                {
                    numericVersion = numericVersion + (int.Parse("" + c) * rm * mult);
                    rm = rm * 10;
                }
                else if (c == '.')
                {
                    mult = mult * 1000;
                    rm = 1;
                }
            }
            return numericVersion;
        }
        private static bool IsNumeric(char c)
        {
            if (c == '0') return true;
            if (c == '1') return true;
            if (c == '2') return true;
            if (c == '3') return true;
            if (c == '4') return true;
            if (c == '5') return true;
            if (c == '6') return true;
            if (c == '7') return true;
            if (c == '8') return true;
            if (c == '9') return true;
            return false;
        }

        /// <summary>
        /// The root element must be named "settings", and parse exceptions count as invalid. An
        /// invalid document leaves the status and the URL as they were.
        /// </summary>
        private static void ParseVersionInfo(string config)
        {
            XDocument settingsDoc = null;
            if (!string.IsNullOrEmpty(config))
            {
                bool validSettings = false;
                try
                {
                    settingsDoc = XDocument.Parse(config);
                    validSettings = settingsDoc.Root.Name.ToString().Equals("settings");

                }
                catch (Exception) { validSettings = false; }
                if (!validSettings)
                {
                    UnityEngine.Debug.LogWarning("[core-x] online settings file was invalid!");
                    settingsDoc = null;
                }
            }
            if (settingsDoc != null)
            {
                var versions = settingsDoc.Root.Element("versions");
                if (versions != null)
                {
                    var versionInfo = versions.Elements("version");
                    if (versionInfo != null)
                    {
                        // Each applicable entry overwrites the status and the store URL, so the
                        // last matching entry in document order wins.
                        foreach(var v in versionInfo)
                        {
                            if (v.Attributes() != null)
                            {
                                var storeURL = v.Attribute("store_url");
                                var version = v.Attribute("version");
                                var minVersion = v.Attribute("min_version");
                                var platform = v.Attribute("platform");
                                var profile = v.Attribute("profile");
                                // Entries without store_url or version are skipped entirely.
                                if (storeURL != null && version != null)
                                {
                                    string platformString = platform != null ? platform.Value : string.Empty;
                                    string profileString = profile != null ? profile.Value : string.Empty;
                                    bool isApplicable = true;
                                    if (!string.IsNullOrEmpty(profileString))
                                    {
                                        // A profile attribute must match the build profile name,
                                        // ignoring case; a missing or empty attribute matches
                                        // every profile.
                                        if (profileString.ToLower() != CxApi.Settings.BuildProfile.name.ToLower())
                                        {
                                            isApplicable = false;
                                        }
                                    }
                                    if (isApplicable && !string.IsNullOrEmpty(platformString))
                                    {
                                        // Only the attribute is lowercased here;
                                        // GetPlatformString's value is compared as it is.
                                        if (platformString.ToLower() != CxApi.GetPlatformString())
                                        {
                                            isApplicable = false;
                                        }
                                    }
                                    if (isApplicable)
                                    {

                                        int availableVersion = ConvertToNumericVersion(version.Value);
                                        int currentVersion = ConvertToNumericVersion(CxApi.Settings.GetAppVersion());
                                        if (currentVersion < availableVersion)
                                        {
                                            // Required applies only when the current version is
                                            // below both version and min_version; otherwise an
                                            // older app gets UpdateAvailable.
                                            if (minVersion != null && currentVersion < ConvertToNumericVersion(minVersion.Value))
                                            {
                                                _latestUpdateStatus = UpdateStatus.UpdateRequired;
                                            }
                                            else
                                            {
                                                _latestUpdateStatus = UpdateStatus.UpdateAvailable;
                                            }
                                        }
                                        else
                                        {
                                            // An equal or newer current version counts as the
                                            // latest version.
                                            _latestUpdateStatus = UpdateStatus.LatestVersion;
                                        }
                                        _storeURL = storeURL.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
