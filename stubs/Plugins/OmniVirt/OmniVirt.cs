// Stand-in for the OmniVirt SDK's billboard ad. The ad service is not rebuilt: LoadAd ends in
// Success or Failed as the host sets BillboardAd.fill.
using System;
using UnityEngine;

namespace OmniVirt
{
    public enum AdState { None, Loading, Success, Failed }

    public class BillboardAd
    {
        public static bool fill = true;
        int _adSpaceId;
        public AdState adState;
        public event Action AdStatusChanged;

        public BillboardAd(int adSpaceId)
        {
            _adSpaceId = adSpaceId;
        }

        public void LoadAd(GameObject renderPlane)
        {
            Debug.Log("[omnivirt] ad space " + _adSpaceId + " on " + renderPlane.name);
            adState = fill ? AdState.Success : AdState.Failed;
            if (AdStatusChanged != null) AdStatusChanged();
        }
    }
}
