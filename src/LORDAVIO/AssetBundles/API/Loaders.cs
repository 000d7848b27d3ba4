/*
 * Gives one progress interface over two Unity operations: loading an asset bundle from a file, and
 * a web download. Callers can poll either one through GetProgress.
 */
using UnityEngine;

namespace LORDAVIO.AssetBundles.API
{
    public abstract class Progress
    {
        public abstract float GetProgress();
    }
    public class LoadFileProgress : Progress
    {
        private AssetBundleCreateRequest _r;
        public LoadFileProgress(AssetBundleCreateRequest r)
        {
            _r = r;
        }
        public override float GetProgress()
        {
            // Reads AssetBundleCreateRequest.progress live on each call.
            return _r.progress;
        }
    }

    public class DownloadProgress : Progress
    {
        private UnityEngine.Networking.UnityWebRequest _wr;
        public DownloadProgress(UnityEngine.Networking.UnityWebRequest wr)
        {
            _wr = wr;
        }
        public override float GetProgress()
        {
            // Reads UnityWebRequest.downloadProgress live on each call.
            return _wr.downloadProgress;
        }
    }
}
