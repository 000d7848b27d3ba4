using System;
using System.Collections;

using UnityEngine;
using UnityEngine.Networking;

using CoreX;

namespace LORDAVIO.AssetBundles.API
{
	/// <summary>
	/// API for downloading and loading AssetBundles.
	/// </summary>
	public static class cxAssetBundles
	{
		/// <summary>
		/// Downloads the specified asset bundle from remote URL.
		/// </summary>
		/// <param name="url">URL of the asset bundle.</param>
		/// <param name="ready">Completion callback.</param>
		/// <param name="error">Error callback.</param>
		public static Progress LoadRemoteBundle(string url, Action<AssetBundle> ready, Action<string> error = null)
		{
			// Passing CRC 0 downloads without a CRC check.
			return LoadRemoteBundle(url, 0, ready, error);
		}

		/// <summary>
		/// Downloads the specified asset bundle from remote URL.
		/// </summary>
		/// <param name="url">URL of the asset bundle.</param>
		/// <param name="crc">CRC code to verify version on download. Get CRC from manifest file.</param>
		/// <param name="ready">Completion callback.</param>
		/// <param name="error">Error callback.</param>
		public static Progress LoadRemoteBundle(string url, uint crc, Action<AssetBundle> ready, Action<string> error = null)
		{
			// Relative URLs get the server base prefixed; see PatchURL.
			url = PatchURL(url);

			uint cacheVersion = GetCacheVersion();
			UnityWebRequest wr = null;
			// Positive versions store the bundle in Unity's cache under that version, so changing
			// the setting forces a fresh download. Zero requests without caching.
			if (cacheVersion > 0)
			{
				// Bundle to cache
				wr = UnityWebRequest.GetAssetBundle(url, cacheVersion, crc);
			}
			else
			{
				// Bundle with no cache
				wr = UnityWebRequest.GetAssetBundle(url, crc);
			}

			// Anti cache
			wr.SetRequestHeader("Cache-Control", "no-cache, no-store, must-revalidate");
			// Asks HTTP caches and proxies not to serve a stored copy, so only Unity's versioned
			// cache can skip the download.
			wr.SetRequestHeader("Pragma", "no-cache");
			wr.SetRequestHeader("Expires", "0");

			// Returns before the download finishes; callbacks run later from a coroutine on the
			// shared runtime behaviour. The wrappers make null callbacks safe.
			StartCoroutine(DownloadBundleCoroutine(wr, (aBundle) =>
			{
				if (ready != null) ready(aBundle);
			}, (err) =>
			{
				if (error != null) error(err);
			}));

			return new DownloadProgress(wr);
		}


		/// <summary>
		/// Determines whether asset bundle is previously cached with specified url.
		/// </summary>
		/// <returns><c>true</c> if is bundle cached the specified url; otherwise, <c>false</c>.</returns>
		/// <param name="url">URL.</param>
		public static bool IsBundleCached(string url)
		{
			url = PatchURL(url);
            // Uses the same patched URL and version as LoadRemoteBundle, so it checks the entry a
            // download would create.
            return Caching.IsVersionCached(url, (int)GetCacheVersion());
		}

		/// <summary>
		/// A negative setting yields 0, which means no caching.
		/// </summary>
		static UInt32 GetCacheVersion()
		{
			uint version = (uint)CxApi.Settings.BuildProfile.cacheWithVersion;
			if (CxApi.Settings.BuildProfile.cacheWithVersion < 0)
			{
				version = 0;
			}
			return version;
		}

		/// <summary>
		/// Clears the asset bundle cache.
		/// </summary>
		public static void ClearCache()
		{
			// Clears every bundle in Unity's cache, not only those loaded here.
			Caching.ClearCache();
		}

		/// <summary>
		/// A static class cannot run coroutines, so they run on the shared runtime behaviour and
		/// stop if that object is destroyed.
		/// </summary>
		static Coroutine StartCoroutine(IEnumerator r)
		{
			return LORDAVIO.Internal.InternalUtil.GetRuntimeBehaviour().StartCoroutine(r);
		}

		static string PatchURL(string url)
		{
			// Any URL starting with "http", https included, is used as is. Other URLs are appended
			// to the server URL with no separator added.
			if (url.StartsWith("http"))
				return url;
			
			return CxApi.Settings.BuildProfile.assetBundleServerURL + url;
		}

		/// <summary>
		/// Loads the bundle remote information.
		/// </summary>
		/// <param name="bundleURL">URL.</param>
		/// <param name="ready">Ready.</param>
		/// <param name="error">Error.</param>
		public static void LoadRemoteBundleInfo(string bundleURL, Action<RemoteBundleInfo> ready, Action<string> error = null)
		{
			bundleURL = PatchURL(bundleURL);
			// Ready and error are never null in the coroutine because these wrappers are passed.
			StartCoroutine(DownloadManifestCoroutine(bundleURL + ".manifest", (bundle) =>
			{
				if (ready != null) ready(bundle);
			}, (err) =>
			{
				if (error != null) error(err);
			}));
		}

		static IEnumerator DownloadManifestCoroutine(string manifestURL, Action<RemoteBundleInfo> ready, Action<string> error = null)
		{
			using (WWW www = new WWW(manifestURL))
			{
				yield return www;

				if (!string.IsNullOrEmpty(www.error))
				{
					error(www.error);
					yield break;
				}

				// Given "CRC: 12345", ParseCRC returns " 12345"; uint.Parse accepts the leading
				// space.
				string crc = ParseCRC(www.text);
				string version = ParseVersion(www.text);

				if (String.IsNullOrEmpty(crc))
				{
					error("Failed to parse CRC");
				}
				else
				{
					RemoteBundleInfo bi = new RemoteBundleInfo();
					bi.crc = uint.Parse(crc);
					// Replace removes every ".manifest" in the string, not only the suffix.
					bi.url = manifestURL.Replace(".manifest", "");

					ready(bi);
				}

				yield return null;
			}
		}

		/// <summary>
		/// The scan stops at the first character that is neither a space nor a digit.
		/// </summary>
		static string ParseCRC(string manifest)
		{
			string crc = String.Empty;

			int begin = manifest.IndexOf("CRC:");
			if (begin == -1)
				return crc;

			begin += 4;

			int end = begin;
			while (end < manifest.Length)
			{
				if (manifest[end] != ' ' && !IsNumeric(manifest[end]))
					break;

				end++;
			}

			crc = manifest.Substring(begin, end - begin);
			return crc;
		}

		static string ParseVersion(string manifest)
		{
			string version = String.Empty;

			int begin = manifest.IndexOf("serializedVersion:");
			if (begin == -1)
				return version;

			begin += 18;

			int end = begin;
			while (end < manifest.Length)
			{
				if (manifest[end] != ' ' && !IsNumeric(manifest[end]))
					break;

				end++;
			}

			version = manifest.Substring(begin, end - begin);
			return version;
		}

		/// <summary>
		/// The hash runs to the end of its line, so any character counts.
		/// </summary>
		static string ParseHash(string manifest)
		{
			string hash = String.Empty;

			int begin = manifest.IndexOf(" Hash:");
			if (begin == -1)
				return hash;

			begin += 6;

			int end = begin;
			while (end < manifest.Length)
			{
				if (manifest[end] == '\n')
					break;

				end++;
			}

			hash = manifest.Substring(begin, end - begin);
			return hash;
		}

		/// <summary>
		/// Only ASCII digits count; char.IsDigit would also accept other Unicode digits.
		/// </summary>
		static bool IsNumeric(char c)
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

		static IEnumerator DownloadBundleCoroutine(UnityWebRequest wr, Action<AssetBundle> ready, Action<string> error)
		{
			yield return wr.Send();

			// HTTP status errors are not network errors and reach the branch below.
			if (wr.isNetworkError)
			{
				error(wr.error);
			}
			else
			{
				// get our asset bundle
				AssetBundle bundle = (wr.downloadHandler as DownloadHandlerAssetBundle).assetBundle;

				// null since already loaded
				if (bundle == null)
				{
					error("Error loading bundle, probably another bundle with same files is already loaded.");
				}
				else
				{
					// bundle ready!
					ready(bundle);
				}
			}
		}

		/// <summary>
		/// Loads the asset bundle included in the build.
		/// </summary>
		/// <returns>The local bundle.</returns>
		/// <param name="name">Name on the StreamingAssets folder with extension.</param>
		/// <param name="ready">Ready.</param>
		/// <param name="error">Error.</param>
		public static Progress LoadLocalBundle(string name, Action<AssetBundle> ready, Action<string> error)
		{
			// The name is relative to StreamingAssets and must include the extension.
			AssetBundleCreateRequest req = AssetBundle.LoadFromFileAsync(Application.streamingAssetsPath + "/" + name);

			StartCoroutine(LoadLocalBundleCoroutine(req, name, (loaded) =>
			{
				if (ready != null) ready(loaded);
			}, (err) =>
			{
				if (error != null) error(err);
			}));

			return new LoadFileProgress(req);
		}

		static IEnumerator LoadLocalBundleCoroutine(AssetBundleCreateRequest r, string bundleName, Action<AssetBundle> ready, Action<string> error)
		{
			yield return r;

			if (r.assetBundle == null)
			{
				if (error != null)
					error("Failed to load local asset bundle");
				yield break;
			}

			if (ready != null)
				ready(r.assetBundle);
		}

		/// <summary>
		/// Editor and player on the same OS map to one name.
		/// </summary>
		static string CurrentPlatformString()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
				    return "StandaloneWindows";
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
				    return "macOS";
				case RuntimePlatform.Android:
				    return "Android";
				case RuntimePlatform.IPhonePlayer:
				    return "iOS";
			}
			return "unknown";
		}
	}
}
