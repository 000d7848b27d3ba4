/*
 * Reports Unity XR state for IPlatformVRSettings: whether XR is enabled and the current device's
 * model string.
 */
using Adverty.Native;
using UnityEngine.XR;

namespace Adverty.PlatformSpecific
{
    public class VRSettings : IPlatformVRSettings
    {
        public bool IsEnabled()
        {
            return XRSettings.enabled;
        }

        public string GetModel()
        {
            return XRDevice.model;
        }
    }
}
