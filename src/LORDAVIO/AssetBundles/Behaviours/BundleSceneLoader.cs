/*
 * Loads a scene either straight from the build or after loading its dependency bundles in order
 * and then its scene bundle, each from StreamingAssets or a remote server via cxAssetBundles.
 * LoadScene resets state and starts LoadBundles, which runs LoadBundle once per URL and treats an
 * unchanged loaded counter as a failure. The counters drive the progress property, which Update
 * writes into an optional Image, and each stage raises a UnityEvent and a C# event.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


using LORDAVIO.AssetBundles.API;
using LORDAVIO.AppUpdates.API;

namespace LORDAVIO.AssetBundles.Behaviours
{
	public class BundleSceneLoader : MonoBehaviour
	{
		public bool loadOnStart = true;
		public bool unloadAssets = true;

		public string sceneName;
		public string bundleURL;
		public string[] bundleDependeciesURL;

		public bool firstTryLocalScene;
		public bool firstTryLocalBundle;
		public bool checkAppUpdateOnFail;

		[Header("Events")]
		public UnityEvent OnLoading;
		public UnityEvent OnLoadingBundles;
		public UnityEvent OnLoadingScene;
		public UnityEvent OnFailed;
		public UnityEvent OnAppUpdateRequired;

		[Header("UI Binding")]
		public Image bindImageProgress;

		// Has to get from static, since the component will possibly be destroyed after a successful load and we want the bundle object to persist.
		static List<AssetBundle> _lastLoadedDependencies = new List<AssetBundle>();
		public static List<AssetBundle> lastLoadedDependencies{
			get { 
				return _lastLoadedDependencies;
			}
		}

		static AssetBundle _lastSceneBundle = null;
		public static AssetBundle lastLoadedSceneBundle{
			get {
				return _lastSceneBundle;
			}
		}

		public event Action onLoading;
		public event Action onLoadingBundles;
		public event Action<AssetBundle> onLoadedBundle;
		public event Action onLoadingScene;
		public event Action<string> onFailed;
		public event Action onAppUpdateRequired;

		float _progress;
		/// <summary>
		/// While a bundle load is pending, its Progress object supplies the current step's
		/// fraction; otherwise _progress does, which the scene coroutine writes.
		/// </summary>
		Progress _handleThisProgress;

		int _loadingBundle;
		int _bundlesToLoad;
		bool _loadingScene;

		/// <summary>
		/// Splits the range into equal slices, one per bundle plus one for the scene, then adds the
		/// current step's fraction of a slice. With one dependency, sum is 3: while loading the
		/// scene bundle p is 2, giving 1/3 + f/3; during the scene p is min(3, 2) + 1 = 3, giving
		/// 2/3 + f/3.
		/// </summary>
		public float progress{
			get{
				float p = 0f;
				float sum = 1f; // scene itself

				sum += _bundlesToLoad;

				float current = 0f;

				p += (_loadingBundle < _bundlesToLoad) ? _loadingBundle : _bundlesToLoad;
				p += (_loadingScene) ? 1 : 0;

				if (_handleThisProgress != null)
				{
					current = _handleThisProgress.GetProgress();
				}
				else
				{
					current = _progress;
				}

				float steps = 1f / sum * (p - 1);
				current = steps + (current / sum);

				return current;
			}
		}

		List<AssetBundle> _loadedAssetBundles = new List<AssetBundle>();

        private void Start()
        {
        	if (loadOnStart)
        	{
				LoadScene();        		
        	}
        }

		private void Update()
		{
			if (bindImageProgress)
				bindImageProgress.fillAmount = progress;
		}

		public void LoadScene()
		{
			// Static results are cleared so a failed or new load never exposes the previous load's
			// bundles.
			_lastLoadedDependencies.Clear();
			_lastSceneBundle = null;

	        _handleThisProgress = null;
	        _progress = 0f;
	        _loadingScene = false;

	        _loadingBundle = 0;
	        _bundlesToLoad = 0;

			// Uses the scene from the build when allowed and present, skipping all bundle loads
			// and leaving the bundle counters at zero.
			if (firstTryLocalScene && Application.CanStreamedLevelBeLoaded(sceneName))
			{
				TriggerLoading();
				TriggerLoadingScene();

				AsyncOperation ao = SceneManager.LoadSceneAsync(sceneName);
				StartCoroutine(ProgressLocalScene(ao));
			}
			else
			{
				_bundlesToLoad = bundleDependeciesURL.Length + 1;

				TriggerLoading();
				StartCoroutine(LoadBundles());
			}
		}

		/// <summary>
		/// With checkAppUpdateOnFail set, the failure is reported from inside the update check's
		/// callbacks, and an update-required result also raises OnAppUpdateRequired; otherwise the
		/// failure is reported at once.
		/// </summary>
		IEnumerator CheckForAppUpdate(string triggerFail = null)
		{
			if (checkAppUpdateOnFail)
			{
				yield return new WaitForEndOfFrame();
				cxAppUpdates.CheckForUpdates((check) =>
				{
					if (!string.IsNullOrEmpty(triggerFail))
						TriggerFailed(triggerFail);

					if (check == UpdateStatus.UpdateRequired)
					{
						TriggerAppUpdateRequired();
					}
				}, (fail) =>
				{
					if (!string.IsNullOrEmpty(triggerFail))
						TriggerFailed(triggerFail);

				});
			}
			else if (!string.IsNullOrEmpty(triggerFail))
			{
				TriggerFailed(triggerFail);
				yield break;
			}
		}

		IEnumerator LoadBundles()
		{
			TriggerLoadingBundles();
			// Starts at 1 so the progress formula's p - 1 gives zero finished slices while the
			// first bundle loads.
			_loadingBundle = 1;

			int loadCount = _loadingBundle;

			foreach (string s in bundleDependeciesURL)
			{
				yield return StartCoroutine(LoadBundle(s, true));

				// LoadBundle increments _loadingBundle only on success, so an unchanged count
				// means this dependency failed; the remaining dependencies and the scene are then
				// skipped.
				if (_loadingBundle == loadCount)
				{
					UnloadLoadedBundles();
					yield return StartCoroutine(CheckForAppUpdate("Failed to load bundle (" + s + ")"));
					yield break;
				}

				loadCount = _loadingBundle;
			}

			loadCount = _loadingBundle;

			yield return StartCoroutine(LoadBundle(bundleURL, false));

			if (_loadingBundle == loadCount)
			{
				UnloadLoadedBundles();
				yield return StartCoroutine(CheckForAppUpdate("Failed to load bundle (" + bundleURL + ")"));
				yield break;
			}

			// The object is moved to the root and kept across the scene switch so it can still
			// unload the bundles once the new scene is unloaded.
			if (unloadAssets)
			{
				if (this.transform.parent)
					this.transform.SetParent(null);

				DontDestroyOnLoad(this.gameObject);
			}

			TriggerLoadingScene();
			AsyncOperation op = SceneManager.LoadSceneAsync(sceneName);
			StartCoroutine(ProgressLocalScene(op));

			if (unloadAssets)
				SceneManager.sceneUnloaded += SceneManager_sceneUnloaded;
		}

		IEnumerator LoadBundle(string url, bool dependency)
		{
			yield return new WaitForEndOfFrame();

			// Both success and failure callbacks set completed, so the WaitUntil at the end
			// finishes once either fires.
			bool completed = false;

			if (firstTryLocalBundle)
			{
				_handleThisProgress = cxAssetBundles.LoadLocalBundle(url, (done) =>
				{
					_handleThisProgress = null;
					_progress = 0f;
					_loadingBundle++;

					_loadedAssetBundles.Add(done);

					if (dependency)
						_lastLoadedDependencies.Add(done);
					else
						_lastSceneBundle = done;

					TriggerLoadedBundle(done);

					completed = true;

				}, (failed) =>
				{
					// A failed local load retries the same string as a remote URL, which
					// cxAssetBundles prefixes with the configured server URL unless it starts with
					// http.
					_handleThisProgress = cxAssetBundles.LoadRemoteBundle(url, (done) =>
					{
						_handleThisProgress = null;
						_progress = 0f;
						_loadingBundle++;

						_loadedAssetBundles.Add(done);

						if (dependency)
							_lastLoadedDependencies.Add(done);
						else
							_lastSceneBundle = done;

						TriggerLoadedBundle(done);
		
						completed = true;
					}, (failed2) =>
					{
						completed = true;
					});
				});
			}
			else
			{
				_handleThisProgress = cxAssetBundles.LoadRemoteBundle(url, (done) =>
				{
					_handleThisProgress = null;
					_progress = 0f;
					_loadingBundle++;

					_loadedAssetBundles.Add(done);

					if (dependency)
						_lastLoadedDependencies.Add(done);
					else
						_lastSceneBundle = done;

					TriggerLoadedBundle(done);

					completed = true;
				}, (failed) =>
				{
					completed = true;
				});
			}

			yield return new WaitUntil(() =>
			{
				return completed;
			});
		}

		void UnloadLoadedBundles()
		{
			foreach (AssetBundle bundle in _loadedAssetBundles)
				bundle.Unload(true);

			_loadedAssetBundles.Clear();
		}

		/// <summary>
		/// Acts only for the scene this loader opened: unloading with true also destroys objects
		/// created from the bundles, then the handler detaches and the loader destroys itself.
		/// </summary>
		void SceneManager_sceneUnloaded(Scene scene)
		{
			if (scene.name == sceneName)
			{
				foreach (AssetBundle bundle in _loadedAssetBundles)
				{
					bundle.Unload(true);
				}

				SceneManager.sceneUnloaded -= SceneManager_sceneUnloaded;

				Destroy(this.gameObject);
			}
		}

		/// <summary>
		/// Reports estimated rather than measured progress: it rises linearly over one second of
		/// unscaled time, e.g. 0.25 after 0.25 s, then holds at 0.99 until done.
		/// </summary>
		IEnumerator ProgressLocalScene(AsyncOperation ao)
		{
			_progress = 0f;

            float estimate = 1f;
            float timeSpent = 0f;

			while (!ao.isDone)
			{
				timeSpent += Time.unscaledDeltaTime;
				if (timeSpent < estimate)
                {
                	_progress = timeSpent / estimate;
                }
                else
                {
                	_progress = 0.99f;
                }

				yield return new WaitForEndOfFrame();
			}

			_progress = 1f;
		}


		void TriggerFailed(string err)
		{
			OnFailed.Invoke();
			if (onFailed != null) onFailed(err);
		}

		void TriggerLoading()
		{
			OnLoading.Invoke();
			if (onLoading != null) onLoading();
		}

		void TriggerLoadingBundles()
		{
			OnLoadingBundles.Invoke();
			if (onLoadingBundles != null) onLoadingBundles();
		}

		void TriggerLoadedBundle(AssetBundle ab)
		{
			if (onLoadedBundle != null) onLoadedBundle(ab);
		}

		void TriggerLoadingScene()
		{
			_loadingScene = true;

			OnLoadingScene.Invoke();
			if (onLoadingScene != null) onLoadingScene();
		}

		void TriggerAppUpdateRequired()
		{
			OnAppUpdateRequired.Invoke();
			if (onAppUpdateRequired != null) onAppUpdateRequired();
		}
	}
}
