// Stand-in for the Unity engine's events, UI components and XR state (set by the host).
namespace UnityEngine.Events
{
    /// <summary>
    /// Bare event, UI and XR types; this Button lacks the onClick event that Unity's Button has.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        UnityAction _calls;

        public void AddListener(UnityAction call)
        {
            _calls += call;
        }

        public void Invoke()
        {
            if (_calls != null) _calls();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
    }

    public class Image : MonoBehaviour
    {
        public float fillAmount;
    }
}

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled;
        public static string loadedDeviceName = string.Empty;
    }

    public static class XRDevice
    {
        public static string model = string.Empty;
    }
}
