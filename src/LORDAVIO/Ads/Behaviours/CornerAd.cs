/*
 * Drives the shared corner layout ad through cxAds, using its state: NoAd, Loading or AdReady.
 * Start can preload and show the ad, and ShowAd moves it to a visible state from whatever state it
 * is in. The coroutines poll the state once per frame until it leaves Loading. Each step is
 * mirrored by a UnityEvent, and OnFail fires whenever the state is neither ready nor loadable.
 * CloseAd runs on destroy when closeOnDestroy is set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using LORDAVIO.Ads.API;

namespace LORDAVIO.Ads.Behaviours
{
    public class CornerAd : MonoBehaviour
    {
        [Header("Events")]
        public UnityEvent OnLoad;
        public UnityEvent OnLoadComplete;
        public UnityEvent OnShow;
        public UnityEvent OnFail;

        public bool loadOnStart = true;
        public bool showOnStart = true;
        public bool closeOnDestroy = true;

        void Start()
        {
            // An ad that is already ready only raises OnLoadComplete here; the else branch below
            // still shows it when showOnStart is set.
            if (loadOnStart && cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.AdReady)
            {
                TriggerLoadComplete();
            }

            // preload the layout ad and trigger load event
            if (loadOnStart && cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.NoAd)
            {
                TriggerLoad();
                cxAds.PreloadLayoutAd(LayoutAdType.CornerAd);
                StartCoroutine(WaitForLoad(showOnStart));
            }
            else if (showOnStart)
            {
                ShowAd();
            }
        }

        void OnDestroy()
        {
            if (closeOnDestroy)
            {
                CloseAd();
            }
        }

        public void ShowAd()
        {
            // NoAd starts a preload and then shows, Loading waits and then shows, AdReady shows at
            // once, and any other state raises OnFail.
            if (cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.NoAd)
            {
                TriggerLoad();
                cxAds.PreloadLayoutAd(LayoutAdType.CornerAd);
                StartCoroutine(WaitForLoad(true));
            }
            else if(cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.Loading)
            {
                StartCoroutine(WaitForShow());
            }
            else if (cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.AdReady)
            {
                TriggerShow();
                cxAds.ShowLayoutAd(LayoutAdType.CornerAd);
            }
            else
            {
                TriggerFail();
            }
        }

        IEnumerator WaitForLoad(bool showWhenLoaded)
        {
            // Polling continues each frame while the state is Loading; any other state ends the
            // wait, and everything except AdReady counts as a failure.
            while (cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.Loading)
            {
                yield return new WaitForEndOfFrame();
            }
            if (cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.AdReady)
            {
                TriggerLoadComplete();
                if (showWhenLoaded)
                {
                    TriggerShow();
                    cxAds.ShowLayoutAd(LayoutAdType.CornerAd);
                }
            }
            else
            {
                TriggerFail();
            }
        }

        IEnumerator WaitForShow()
        {
            while (cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.Loading)
            {
                yield return new WaitForEndOfFrame();
            }
            if (cxAds.GetLayoutAdState(LayoutAdType.CornerAd) == AdState.AdReady)
            {
                TriggerShow();
                cxAds.ShowLayoutAd(LayoutAdType.CornerAd);
            }
            else
            {
                TriggerFail();
            }
        }

        public void CloseAd()
        {
            cxAds.CloseLayoutAd(LayoutAdType.CornerAd);
        }

        void TriggerLoad()
        {
            OnLoad.Invoke();
        }

        void TriggerLoadComplete()
        {
            OnLoadComplete.Invoke();
        }

        void TriggerShow()
        {
            OnShow.Invoke();
        }

        void TriggerFail()
        {
            OnFail.Invoke();
        }
    }
}
