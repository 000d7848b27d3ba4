// Stand-in for the AdMix SDK's placement components. The ad service is not rebuilt: once its
// object is activated, an AdvirObject reports the fill that the host sets on it.
using System;
using UnityEngine;

namespace Admix.AdmixCore
{
    public class advirRequest : MonoBehaviour
    {
    }

    public class AdvirObject : MonoBehaviour
    {
        public bool fill = true;
        public event EventHandler PlacementLoadSuccessHandler;
        public event EventHandler PlacementLoadFailedHandler;

        void OnEnable()
        {
            var handler = fill ? PlacementLoadSuccessHandler : PlacementLoadFailedHandler;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
