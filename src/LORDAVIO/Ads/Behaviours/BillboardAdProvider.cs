/*
 * Base class for billboard ad sources used by BillboardAd: Init returns the CPM used for ordering
 * (a negative value skips the provider), and LoadAd reports success through its callback. The
 * helpers read CPM values from CoreX settings keyed by the lowercased provider name.
 */
using UnityEngine;

namespace LORDAVIO.Ads.Behaviours
{
	public abstract class BillboardAdProvider : MonoBehaviour
	{
		/// <summary>
		/// Init the specified container.
		/// </summary>
		/// <returns>The CPM value</returns>
		/// <param name="container">Container.</param>
		public abstract int Init(BillboardAd container);

		public virtual bool RequiresAdLabel()
		{
			return true;
		}

		public abstract void LoadAd(System.Action<bool> completed);

		public abstract bool IsInteractable();

		public abstract string GetProviderName();

		// -----------------------------------------------
		// utilities

		protected virtual int GetCpmConfig(int defaultCpm=0)
		{
			// Keys are cx_<name>_cpmlow, cx_<name>_cpmhigh and cx_<name>_cpm; with the default
			// high of -1, the fixed cpm value is used.
			int low = GetSettingsInt ("cx_" + GetProviderName().ToLower () +"_cpmlow", 0);
			int high = GetSettingsInt ("cx_" + GetProviderName().ToLower () +"_cpmhigh", -1);
			int cpm = GetSettingsInt ("cx_" + GetProviderName().ToLower () +"_cpm", defaultCpm);

			if (high > -1 && high > low) {
				// Integer Random.Range excludes its max, hence the +1: low 2 and high 5 pick a
				// value from 2 to 5.
				cpm = Random.Range (low, high + 1); // made inclusive
			}
			return cpm;
		}

		protected int GetSettingsInt(string name, int def)
		{
			int result = def;
			// The default is passed as a string so a missing setting parses back to it; an
			// unparsable value also falls back to def.
			string str = CoreX.CxApi.Settings.GetVariable (name, string.Empty + def);

			if (int.TryParse (str, out result)) {
				// yay - got a result
			} else {
				result = def;
			}
			return result;
		}

	}
}
