/*
 * Holds two public fields, crc and url, with no behaviour.
 */
namespace LORDAVIO.AssetBundles.API
{
	public class RemoteBundleInfo
	{
		public uint crc;
		public string url;
	}
}
