/*
 * Adapts UnityWebRequest to IPlatformWebRequest so that sending, error checks and texture
 * downloads go through one interface, each method being a single pass-through call.
 */
using Adverty.Native;
using UnityEngine;
using UnityEngine.Networking;

namespace Adverty.PlatformSpecific
{
    public class WebRequest : IPlatformWebRequest
    {
        public AsyncOperation Send(UnityWebRequest request)
        {
            return request.SendWebRequest();
        }

        public bool IsNetworkError(UnityWebRequest request)
        {
            return request.isNetworkError;
        }

        public bool IsHttpError(UnityWebRequest request)
        {
            return request.isHttpError;
        }

        /// <summary>
        /// With nonReadable true, Unity does not keep the downloaded texture's pixel data readable
        /// from script.
        /// </summary>
        public UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return UnityWebRequestTexture.GetTexture(uri, nonReadable);
        }
    }
}
