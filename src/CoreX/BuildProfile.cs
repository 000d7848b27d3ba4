using System;

namespace CoreX
{
	public enum TargetAppstore { GooglePlay, AppStore, Oculus }

	public enum DeviceClass { Unknown, Handheld, Console, Desktop }

	/// <summary>
	/// The build's settings asset, set on the CxApi component by the scene.
	/// </summary>
	[Serializable]
	public class BuildProfile
	{
		public string name = string.Empty;
		public TargetAppstore targetAppstore;
		public string[] buildFlags = new string[0];

		public bool onlineSettings;
		public string onlineSettingsURL;

		public string assetBundleServerURL = string.Empty;
		public int cacheWithVersion;

		public string anzuAppKey;
		public string omnivirtBillboard;
	}
}
