/*
 * Exposes build and device settings as read-through wrappers over CxApi.Settings; the static
 * properties query it on every access, while the flag and variable lookups need an instance.
 */
using UnityEngine;

using CoreX;

namespace LORDAVIO.Settings.API 
{
    /// <summary>
    /// CX.Settings.API values and flags.
    /// </summary>
	public class cxSettings{

		static TargetAppstore _targetAppstore;
	    public static TargetAppstore targetAppstore { get { return CxApi.Settings.BuildProfile.targetAppstore; } }
		public static string appVersion { get { return CxApi.Settings.GetAppVersion (); } }
		public static string appID { get { return CxApi.Settings.GetAppID (); } }
		/// <summary>
		/// The settings value is cast to DeviceClass with no range check.
		/// </summary>
		public static DeviceClass deviceType { get { return (DeviceClass)CxApi.Settings.GetDeviceType(); } }

        public bool HasBuildFlag(string flagName) {
            return CxApi.Settings.HasBuildFlag(flagName);
        }

        public string GetVariable(string name){
		    return CxApi.Settings.GetVariable(name);
		}

		public string GetVariable(string name, string defaultValue){
		    return CxApi.Settings.GetVariable(name, defaultValue);
		}
	}
}
