/*
 * When OnCxReady runs, grants starting cash on a first session, logs the platform as an analytics
 * event, then loads MainMenu, optionally after waiting for an ad to load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;
using CX.API;
using CoreX;
using UnityEngine.XR;

public class InitData : MonoBehaviour
{
    private ObscuredInt START_CASH = 5000;

    private void OnCxReady()
    {
        if (CxApi.IsFirstSession())
        {
            ObscuredPrefs.SetInt("Currency", START_CASH);
        }

        CxApi.Analytics.TrackEvent("platform-" + GetPlatform());

        StartCoroutine(_WaitAndLoadStart());
    }

    private string GetPlatform()
    {
        return (CxApi.VR.vrSystem.ToLower());
    }

    private IEnumerator _WaitAndLoadStart()
    {
        // Waits only when VR is off and the setting wait_for_interstitial is exactly "true"; the
        // loop gives up after about 10 seconds of scaled frame time, roughly 600 frames at 60 fps.
        if (!CxApi.VR.IsVREnabled() && CxApi.Settings.GetVariable("wait_for_interstitial") == "true")
        {
            CxApi.Ads.CacheAd();

            yield return new WaitForEndOfFrame();

            float timeOut = 10f;

            while (timeOut > 0 && CxApi.Ads.IsLoadingAd())
            {
                timeOut -= Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }
        }
        SceneManager.LoadScene("MainMenu");
    }
}
