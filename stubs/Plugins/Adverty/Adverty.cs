// Stand-in for the Adverty SDK. A unit activates when enabled: through the platform adapters that
// the game's assembly holds (EnvironmentSettings.NativeAssembly) it fetches its creative from
// Unit.creativeURL, set by the host; a network or HTTP error is a failed activation.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using Adverty.Native;

namespace Adverty
{
    public static class EnvironmentSettings
    {
        public static Assembly NativeAssembly;
    }

    public static class AdvertyEvents
    {
        public static event Action<Unit> UnitActivatedEvent;
        public static event Action<Unit> UnitFailedActivationEvent;

        internal static void Raise(Unit unit, bool activated)
        {
            var e = activated ? UnitActivatedEvent : UnitFailedActivationEvent;
            if (e != null) e(unit);
        }
    }

    public class Unit : MonoBehaviour
    {
        public static string creativeURL;

        void OnEnable()
        {
            StartCoroutine(Activate());
        }

        static T Adapter<T>()
        {
            var a = EnvironmentSettings.NativeAssembly;
            var type = a == null ? null : a.GetTypes().FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && !t.IsInterface);
            return type == null ? default(T) : (T)Activator.CreateInstance(type);
        }

        IEnumerator Activate()
        {
            var vr = Adapter<IPlatformVRSettings>();
            var web = Adapter<IPlatformWebRequest>();
            if (vr != null) Debug.Log("[adverty] vr " + vr.IsEnabled() + " " + vr.GetModel());
            if (web == null || string.IsNullOrEmpty(creativeURL))
            {
                AdvertyEvents.Raise(this, false);
                yield break;
            }
            var request = web.GetTexture(creativeURL, true);
            yield return web.Send(request);
            AdvertyEvents.Raise(this, !web.IsNetworkError(request) && !web.IsHttpError(request));
        }
    }
}

namespace Adverty.Native
{
    public interface IPlatformWebRequest
    {
        AsyncOperation Send(UnityWebRequest request);
        bool IsNetworkError(UnityWebRequest request);
        bool IsHttpError(UnityWebRequest request);
        UnityWebRequest GetTexture(string uri, bool nonReadable);
    }

    public interface IPlatformVRSettings
    {
        bool IsEnabled();
        string GetModel();
    }

    public interface IAndroidWebViewTexture
    {
        void NativeInitPlugin(IntPtr glIssuePluginEvent, IntPtr enqueueBitmapData, IntPtr getAvailableBitmapDataCount, IntPtr dequeueBitmapData, IntPtr setTextureId);
        void NativeIssuePluginEvent(int eventId);
    }
}
