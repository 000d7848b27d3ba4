/*
 * Implements IAndroidWebViewTexture by forwarding each call straight to the native webviewtexture
 * library through P/Invoke, with no checks or state of its own.
 */
using System;
using System.Runtime.InteropServices;
using Adverty.Native;
using UnityEngine;

namespace Adverty.PlatformSpecific
{
    public class AndroidWebViewTexture : IAndroidWebViewTexture
    {
        [DllImport("webviewtexture")]
        private static extern void InitPlugin(IntPtr glIssuePluginEvent, IntPtr enqueueBitmapData,
            IntPtr getAvailableBitmapDataCount, IntPtr dequeueBitmapData, IntPtr setTextureId);

        [DllImport("webviewtexture")]
        private static extern void IssuePluginEvent(int eventId);

        /// <summary>
        /// Passes the five native function pointers in the order the extern declares, so callers
        /// must supply them in that same order.
        /// </summary>
        public void NativeInitPlugin(IntPtr glIssuePluginEvent, IntPtr enqueueBitmapData,
            IntPtr getAvailableBitmapDataCount, IntPtr dequeueBitmapData, IntPtr setTextureId)
        {
            InitPlugin(glIssuePluginEvent, enqueueBitmapData, getAvailableBitmapDataCount, dequeueBitmapData,
                setTextureId);
        }

        public void NativeIssuePluginEvent(int eventId)
        {
            IssuePluginEvent(eventId);
        }
    }
}
