// Stand-in for the Unity engine's WWW and UnityWebRequest: real HTTP (and file://) in the
// background, asset bundles checked against their CRC-32 and kept in Caching by version.
using System;
using System.Collections.Generic;
using System.IO.Hashing;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Requests go through Host.Fetch and finish when its callback runs; asset bundles with a
    /// version are kept in Caching and served from there.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public string text { get; private set; }

        public WWW(string url)
        {
            Host.Fetch(url, null, (status, body, err) =>
            {
                error = err != null ? err : status >= 400 ? "HTTP " + status : null;
                text = body == null ? string.Empty : Encoding.UTF8.GetString(body);
                isDone = true;
            });
        }

        public override bool keepWaiting { get { return !isDone; } }

        public void Dispose()
        {
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
    }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class UnityWebRequest
    {
        string _url;
        uint _crc;
        int _version;
        bool _done;
        Dictionary<string, string> _headers = new Dictionary<string, string>();

        public DownloadHandler downloadHandler { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        /// <summary>
        /// Only 0 or 1 here, unlike Unity, which reports the fraction received while downloading.
        /// </summary>
        public float downloadProgress { get { return _done ? 1f : 0f; } }

        UnityWebRequest(string url, DownloadHandler handler)
        {
            _url = url;
            downloadHandler = handler;
        }

        public static UnityWebRequest GetAssetBundle(string uri, uint crc)
        {
            return new UnityWebRequest(uri, new DownloadHandlerAssetBundle()) { _crc = crc };
        }

        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
        {
            return new UnityWebRequest(uri, new DownloadHandlerAssetBundle()) { _crc = crc, _version = (int)version };
        }

        internal static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, new DownloadHandler());
        }

        public void SetRequestHeader(string name, string value)
        {
            _headers[name] = value;
        }

        public AsyncOperation Send()
        {
            return SendWebRequest();
        }

        public AsyncOperation SendWebRequest()
        {
            var op = new AsyncOperation();
            var key = _url + "#" + _version;
            if (_version > 0 && Caching.bundles.ContainsKey(key))
            {
                Finish(200, Caching.bundles[key], null);
                op.isDone = true;
                return op;
            }
            Host.Fetch(_url, _headers, (status, body, err) =>
            {
                Finish(status, body, err);
                op.isDone = true;
            });
            return op;
        }

        void Finish(long status, byte[] body, string err)
        {
            _done = true;
            isNetworkError = err != null;
            isHttpError = !isNetworkError && status >= 400;
            error = isNetworkError ? err : isHttpError ? "HTTP " + status : null;
            if (error != null) return;
            var bundleHandler = downloadHandler as DownloadHandlerAssetBundle;
            if (bundleHandler == null) return;
            if (_crc != 0 && Crc32.HashToUInt32(body) != _crc)
            {
                error = "CRC Mismatch. Provided " + _crc + ", calculated " + Crc32.HashToUInt32(body);
                return;
            }
            if (_version > 0) Caching.bundles[_url + "#" + _version] = body;
            bundleHandler.assetBundle = AssetBundle.Load(Encoding.UTF8.GetString(body));
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            // nonReadable is ignored and a plain DownloadHandler is used, unlike Unity, which
            // gives a DownloadHandlerTexture.
            return UnityWebRequest.Get(uri);
        }
    }
}
