/*
 * Fills an in-world billboard with an ad from whichever child provider succeeds first. Start waits
 * according to showMode (at once, after a delay, or until the main camera comes within range) and
 * then runs _LoadBillboard, which does its work only once. That routine collects
 * BillboardAdProvider components under a child named "Providers" and orders them by the CPM each
 * returns from Init. It tries them in turn until one reports success, then toggles the loading and
 * label overlays and fires the matching UnityEvent. The editor-button methods align Adverty and
 * AdMix placements to the billboard and later deactivate them.
 */
using System.Collections;
using System.Collections.Generic;
using Admix.AdmixCore;
using HeavyDutyInspector;
using UnityEngine;
using UnityEngine.Events;

namespace LORDAVIO.Ads.Behaviours
{
	public class BillboardAd : MonoBehaviour
	{
		public ShowBillboard showMode;
		[HideConditional("showMode", (int) ShowBillboard.Delay)]
		public float delay = 1f;
		[HideConditional("showMode", (int) ShowBillboard.Distance)]
		public float distance = 50f;
		public Transform loadingOverlay;
		public Transform adLabelOverlay;

		[Header ("Events")]
		public UnityEvent OnStart;
		public UnityEvent OnLoading;
		public UnityEvent OnAdReady;
		public UnityEvent OnAdFailed;

		[Header("External Placements")]
		[Button ("Quick Align", "EditorQuickAlign", false)]
		public advirRequest adMixImage;
		[HideConditional("allowVideo", true)]
		public advirRequest adMixVideo;

		public Adverty.Unit adverty;

		/// <summary>
		/// Set in _LoadBillboard to the child named "Providers"; null when there is none.
		/// </summary>
		private Transform rootProviders;
		public string placementTag = "billboard";

		public bool staticObject = true;
		public bool allowVideo = true;
		public bool allowInteraction = true;

		[Button ("Finalize", "EditorFinalize", false)]
		[Comment("Create the placement using Adverty and/or AdMix. Attach them to the Billboard and select 'Quick Align' to align them. Then you can tweak the size and position. Once all is ready select 'Finanlize' to ensure all external placements are disabled.")]
		public bool enableAfterAlign = true;

		/// <summary>
		/// Kept in descending CPM order by AddToList and filled during the single load pass.
		/// </summary>
		private List<BillboardAdProvider> providers = new List<BillboardAdProvider>();

		private void Awake()
		{
			// Children named "@@editor@@" are hidden at runtime, and the ad label stays off until
			// a loaded ad asks for it.
			DisableEditorObjects();
			if (adLabelOverlay) adLabelOverlay.gameObject.SetActive(false);
		}

		/// <summary>
		/// Makes loading one-shot: later LoadBillboard calls, or a Start that reaches its load,
		/// return without doing anything.
		/// </summary>
		private bool _loadCalled = false;

		public void LoadBillboard()
		{
			StartCoroutine(_LoadBillboard());
		}

		private void EditorQuickAlign()
		{
			if (adverty) AlignAdverty(adverty);
			if (adMixImage) AlignAdMix(adMixImage);
			if (adMixVideo) AlignAdMix(adMixVideo);
		}

		private void EditorFinalize()
		{
			if (adverty) FinalizeAdverty(adverty);
			if (adMixImage) FinalizeAdMix(adMixImage);
			if (adMixVideo) FinalizeAdMix(adMixVideo);
		}

		private void AlignAdMix(advirRequest unit)
		{
			// not quite right but good enough
			Transform parent = unit.transform.parent;
			// Reparenting to the billboard so that zeroing the local pose snaps the unit to the
			// billboard's origin and rotation; restoring the old parent keeps that world pose.
			unit.transform.SetParent(transform);
			unit.transform.localPosition = Vector3.zero;
			unit.transform.localEulerAngles = Vector3.zero;
			unit.transform.SetParent(parent);
			if (enableAfterAlign) unit.gameObject.SetActive(true);
		}

		private void AlignAdverty(Adverty.Unit unit)
		{
			// not quite right but good enough
			Transform parent = unit.transform.parent;
			unit.transform.SetParent(transform);
			unit.transform.localPosition = Vector3.zero;
			// Adverty units are turned 180 degrees about Y, unlike AdMix units.
			unit.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
			unit.transform.SetParent(parent);
			if (enableAfterAlign) unit.gameObject.SetActive(true);
		}

		private void FinalizeAdverty(Adverty.Unit unit)
		{
			unit.gameObject.SetActive(false);
		}

		private void FinalizeAdMix(advirRequest unit)
		{
			unit.gameObject.SetActive(false);
		}

		private IEnumerator _LoadBillboard()
		{
			if(!_loadCalled)
			{
				_loadCalled = true;
				OnLoading.Invoke();
				if (loadingOverlay) {
					loadingOverlay.gameObject.SetActive(true);
				}
				string providerName = string.Empty;

				// A missing tag aborts before any provider is tried and reports failure.
				if (string.IsNullOrEmpty(placementTag)) {
					Debug.LogError ("Billboard Placement not set");
					if (loadingOverlay) {
						loadingOverlay.gameObject.SetActive (false);
					}
					OnAdFailed.Invoke ();
					yield break;
				}

				// get info from settings
				rootProviders = GetRootProviders();
				List<int> cpmMapping = new List<int>(); // These are in parallel
				// Without a Providers child the loop runs zero times, the list stays empty, and
				// the load ends in OnAdFailed.
				for (var i = 0; rootProviders && i < rootProviders.childCount; ++i)
				{
					var child = rootProviders.GetChild(i);
					var prov = child.GetComponent<BillboardAdProvider> ();
					if (prov) {
						int cpm = prov.Init (this);
						// A negative CPM from Init leaves the provider out of the rotation
						// entirely.
						if (cpm >= 0) AddToList (prov, cpm, cpmMapping); // Only for others that should have a CPM value
					}
				}
				bool isLoaded = false;
				bool requiresLabel = true;
				// try the providers in order -- this will return when the first one succeedes, or if they all fail
				foreach (var prov in providers) {
					Debug.Log("Loading... " + prov.GetProviderName());
					bool loading = true;
					// The callback may fire during LoadAd or on a later frame; the loop below
					// polls once per frame until it has fired.
					prov.LoadAd (
						ok => {
							isLoaded = ok;
							if(ok)
							{
								providerName = prov.GetProviderName();
								requiresLabel = prov.RequiresAdLabel();
							}
							loading = false;
							Debug.Log("... " + prov.GetProviderName() + " Done [" + (ok?"OK]":"NoAd]"));
						}
					);
					while (loading && !isLoaded) yield return new WaitForEndOfFrame();
					// The first success stops the search; a failure moves on to the next provider.
					if (isLoaded) {
						break;
					}
				}

				// get rid of the loading screen etc
				if (loadingOverlay) {
					loadingOverlay.gameObject.SetActive (false);
				}
				if (isLoaded) {
					if (adLabelOverlay) {
						adLabelOverlay.gameObject.SetActive (requiresLabel);
					}
					OnAdReady.Invoke ();
					// The impression is reported under the name of the provider that succeeded.
					CoreX.CxApi.Analytics.TrackAdImpression(providerName, 7);
				} else {
					OnAdFailed.Invoke ();
				}
			}
		}


		private Transform GetRootProviders() {
			Transform root = null;

			// search for the Providers
			for (var i = 0; i < transform.childCount; ++i) {
				root = transform.GetChild (i);
				// Only direct children are searched, and the first one named "Providers" is used.
				if (root.gameObject.name == "Providers")
					return root;
			}
			return null;
		}

		// Show the ad once the parent becomes visible
		private IEnumerator Start()
		{
			OnStart.Invoke();
			if (this.showMode == ShowBillboard.Now) {
				// Yielding the nested enumerator makes Unity run the load as a sub-coroutine of
				// Start.
				yield return _LoadBillboard ();
				yield break;
			}

			if (this.showMode == ShowBillboard.Delay) {
				
				// A delay of zero or less loads at once.
				if (delay > 0f) yield return new WaitForSeconds (delay);
				yield return _LoadBillboard ();
				yield break;
			}

			if (this.showMode == ShowBillboard.Distance) {
				// Without a main camera, Distance mode never loads. The camera transform is taken
				// once, and its position is re-read every frame until it is within distance.
				if (Camera.main) {
					Transform player = Camera.main.transform;
					float currentDistance = Vector3.Distance (transform.position, player.position);
					while (currentDistance > distance) {
						yield return new WaitForEndOfFrame ();
						currentDistance = Vector3.Distance (transform.position, player.position);
					}
					yield return _LoadBillboard ();
					yield break;
				}
			}
		}

		private void AddToList(BillboardAdProvider prov, int cpm, List<int> cpmMap)
		{
			if (cpmMap.Count == 0) {
				providers.Add (prov);
				cpmMap.Add (cpm);
				return;
			}
			// Inserts before the first entry with a lower CPM, keeping descending order with ties
			// in arrival order. E.g. CPMs [10,5]: adding 7 lands at index 1, giving [10,7,5];
			// adding 10 passes the existing 10 and also lands at index 1; adding 3 finds no lower
			// entry and appends.
			int idx = -1;
			for (var i = 0; i < providers.Count; ++i) {
				if (cpmMap [i] < cpm) {
					idx = i;
					break;
				}
			}
			if (idx >= 0) {
				providers.Insert (idx, prov);
				cpmMap.Insert (idx, cpm);
			} else {
				providers.Add (prov);
				cpmMap.Add (cpm);
			}
		}

		private void DisableEditorObjects()
		{
			for (var i = 0; i < transform.childCount; ++i) {
				if (transform.GetChild (i).name == "@@editor@@") {
					transform.GetChild (i).gameObject.SetActive (false);
				}
			}
		}
	}
}
