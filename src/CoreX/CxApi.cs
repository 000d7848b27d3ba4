/*
 * Keeps one build profile, a first-session flag and a table of remote variables in static fields,
 * which the nested static classes Settings and Ads read. Awake, on an object kept across scene
 * loads, makes its serialized profile the static one and records the session in PlayerPrefs. Start
 * then downloads an XML settings file when the profile asks for online settings, fills the
 * variable table, and only after that sends OnCxReady to the GameObjects it finds. Ads reads its
 * AdMob unit id and cooldown from that table, so a CacheAd call made before the table is filled
 * finds no unit id and caches nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

namespace CoreX
{
	public enum PrepareExperienceAdMode { Current }

	/// <summary>
	/// The framework core: build settings and remote variables, VR state, interstitial ads and
	/// analytics. Kept across scene loads; sends OnCxReady to the scene once the online settings
	/// are in.
	/// </summary>
	public class CxApi : MonoBehaviour
	{
		public BuildProfile buildProfile = new BuildProfile();

		static BuildProfile _profile = new BuildProfile();
		static bool _firstSession;
		static Dictionary<string, string> _variables = new Dictionary<string, string>();

		void Awake()
		{
			DontDestroyOnLoad(gameObject);
			_profile = buildProfile;
			// The key is checked before SetInt writes it, so only a run that starts with no
			// cx_session key counts as a first session; any later Awake sees false.
			_firstSession = !PlayerPrefs.HasKey("cx_session");
			if (_firstSession) Debug.Log("[core-x] first session");
			PlayerPrefs.SetInt("cx_session", 1);
		}

		IEnumerator Start()
		{
			_variables.Clear();
			if (_profile.onlineSettings && !string.IsNullOrEmpty(_profile.onlineSettingsURL))
			{
				// Each @@rnd@@ in the URL becomes a random non-negative integer, so each request
				// uses a different URL.
				var www = new WWW(_profile.onlineSettingsURL.Replace("@@rnd@@", string.Empty + UnityEngine.Random.Range(0, int.MaxValue)));
				yield return www;
				if (string.IsNullOrEmpty(www.error))
				{
					ParseVariables(www.text);
				}
				else
				{
					Debug.LogWarning("[core-x] online settings failed: " + www.error);
				}
			}
			foreach (var o in FindObjectsOfType<GameObject>())
			{
				o.SendMessage("OnCxReady", SendMessageOptions.DontRequireReceiver);
			}
		}

		/// <summary>
		/// Expects a variables element under the root that holds variable elements with name and
		/// value attributes; a repeated name keeps the last value. Malformed XML, a missing
		/// variables element, or a variable without a name throws and is caught, and the entries
		/// read before it are kept.
		/// </summary>
		static void ParseVariables(string config)
		{
			try
			{
				foreach (var v in XDocument.Parse(config).Root.Element("variables").Elements("variable"))
				{
					_variables[(string)v.Attribute("name")] = (string)v.Attribute("value");
				}
			}
			catch (Exception)
			{
				Debug.LogWarning("[core-x] online settings file was invalid!");
			}
		}

		public static void QuitApp()
		{
			Application.Quit();
		}

		public static bool IsFirstSession()
		{
			return _firstSession;
		}

		public static string GetPlatformString()
		{
			return Application.platform.ToString().ToLower();
		}

		public static class Settings
		{
			public static BuildProfile BuildProfile { get { return _profile; } }

			public static string GetVariable(string name)
			{
				return GetVariable(name, string.Empty);
			}

			public static string GetVariable(string name, string defaultValue)
			{
				string value;
				return _variables.TryGetValue(name, out value) ? value : defaultValue;
			}

			public static string GetAppVersion()
			{
				return Application.version;
			}

			public static string GetAppID()
			{
				return Application.identifier;
			}

			/// <summary>
			/// Android and iPhone give Handheld (1); every other platform gives Desktop (3).
			/// </summary>
			public static int GetDeviceType()
			{
				switch (Application.platform)
				{
					case RuntimePlatform.Android:
					case RuntimePlatform.IPhonePlayer:
						return (int)DeviceClass.Handheld;
				}
				return (int)DeviceClass.Desktop;
			}

			public static bool HasBuildFlag(string name)
			{
				return Array.IndexOf(_profile.buildFlags, name) >= 0;
			}
		}

		public static class VR
		{
			public static string vrSystem
			{
				get { return string.IsNullOrEmpty(XRSettings.loadedDeviceName) ? "None" : XRSettings.loadedDeviceName; }
			}

			public static bool IsVREnabled()
			{
				return XRSettings.enabled;
			}

			/// <summary>
			/// True while a device is loaded but XR is not yet enabled, or XR is enabled with no device.
			/// </summary>
			public static bool IsSwitchingMode()
			{
				return XRSettings.enabled == string.IsNullOrEmpty(XRSettings.loadedDeviceName);
			}
		}

		/// <summary>
		/// Interstitials on AdMob, unit id from the variable cx_is_admob; shown at most once per
		/// cx_is_cooldown seconds when the caller asks for the cooldown.
		/// </summary>
		public static class Ads
		{
			static InterstitialAd _interstitial;
			static bool _loading;
			static float _lastShown = float.MinValue;

			public static void CacheAd()
			{
				string unitId = Settings.GetVariable("cx_is_admob", string.Empty);
				// Returns at once while an ad is held (loaded or still loading) or while
				// cx_is_admob is empty, so repeated calls make only one request.
				if (_interstitial != null || string.IsNullOrEmpty(unitId)) return;
				var ad = new InterstitialAd(unitId);
				_interstitial = ad;
				_loading = true;
				ad.OnAdLoaded += (sender, args) => { _loading = false; };
				ad.OnAdFailedToLoad += (sender, args) =>
				{
					_loading = false;
					ad.Destroy();
					_interstitial = null;
				};
				ad.LoadAd(new AdRequest.Builder().Build());
			}

			public static bool IsLoadingAd()
			{
				return _loading;
			}

			public static void PrepareExperienceAd(PrepareExperienceAdMode mode)
			{
				CacheAd();
			}

			public static void LoadExperienceAdAsync(string nextScene, bool useCooldown)
			{
				float cooldown;
				// A missing cx_is_cooldown gives 60 seconds; a value that does not parse leaves
				// cooldown at 0.
				float.TryParse(Settings.GetVariable("cx_is_cooldown", "60"), out cooldown);
				var ad = _interstitial;
				// For example, with a cooldown of 60 and the last show at 100 s, a call at 130 s
				// with useCooldown loads the scene at once and keeps the ad cached for later.
				if (ad == null || !ad.IsLoaded() || (useCooldown && Time.realtimeSinceStartup < _lastShown + cooldown))
				{
					SceneManager.LoadSceneAsync(nextScene);
					return;
				}
				// The field is cleared before Show so that the next CacheAd requests a fresh ad;
				// the scene loads only after this ad closes.
				_interstitial = null;
				_lastShown = Time.realtimeSinceStartup;
				ad.OnAdClosed += (sender, args) =>
				{
					ad.Destroy();
					SceneManager.LoadSceneAsync(nextScene);
				};
				ad.Show();
			}
		}

		public static class Analytics
		{
			public static void TrackEvent(string eventName)
			{
				Debug.Log("[cx-analytics] event " + eventName);
			}

			public static void TrackAdImpression(string provider, int type)
			{
				Debug.Log("[cx-analytics] impression " + provider + " " + type);
			}
		}
	}
}
