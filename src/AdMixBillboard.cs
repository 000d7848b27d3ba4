/*
 * Connects an AdMix placement to the BillboardAdProvider contract. Init picks the video or image
 * request object from the container, subscribes to its load events and returns GetCpmConfig's
 * value, or -1 when there is no request object. LoadAd stores the callback and starts a coroutine
 * that activates the request object only when IsRequiredMode holds; otherwise it reports false at
 * once. The load handlers report through the stored callback and then clear it, so they answer
 * each LoadAd at most once.
 */
using Admix.AdmixCore;
using LORDAVIO.Ads.Behaviours;
using System;
using System.Collections;
using UnityEngine;

public class AdMixBillboard : BillboardAdProvider
{
    public bool video;
    private advirRequest admixRequest;
    public System.Action<bool> completedEvent;

    public override int Init(BillboardAd container)
    {
        // A video provider takes the video request only when the container allows video; otherwise
        // admixRequest keeps its earlier value, which is null on a first call and leads to -1.
        if (video)
        {
            if (container.allowVideo)
            {
                admixRequest = container.adMixVideo;
            }
        }
        else
        {
            admixRequest = container.adMixImage;
        }
        if (admixRequest == null)
        {
            return (-1);
        }
        var requestItem = admixRequest.GetComponent<AdvirObject>();
        requestItem.PlacementLoadSuccessHandler += OnAdmixLoaded;
        requestItem.PlacementLoadFailedHandler += OnAdmixFailed;
        this.gameObject.SetActive(true);
        return GetCpmConfig(video ? 20 : 15);
    }

    private void OnAdmixLoaded(object sender, EventArgs e)
    {
        if (completedEvent != null)
        {
            completedEvent(true);
            completedEvent = null;
        }
    }
    private void OnAdmixFailed(object sender, EventArgs e)
    {
        if (completedEvent != null)
        {
            completedEvent(false);
            completedEvent = null;
            // Failure also hides the request object, but only when a callback was still waiting.
            admixRequest.gameObject.SetActive(false);
        }
    }
    public override void LoadAd(Action<bool> completed)
    {
        this.completedEvent = completed;
        StartCoroutine(_HandleRequest());
    }

    public override bool IsInteractable()
    {
        return false;
    }

    public override string GetProviderName()
    {
        return video ? "admixvid" : "admix";
    }

    /// <summary>
    /// True exactly when VR being enabled and a mode switch being in progress differ; for example,
    /// VR enabled during a switch gives false.
    /// </summary>
    private bool IsRequiredMode()
    {
        if (CoreX.CxApi.VR.IsVREnabled() && !CoreX.CxApi.VR.IsSwitchingMode())
        {
            return true;
        }
        if (!CoreX.CxApi.VR.IsVREnabled() && CoreX.CxApi.VR.IsSwitchingMode())
        {
            return true;
        }
        return false;
    }

    private IEnumerator _HandleRequest()
    {
        if (IsRequiredMode())
        {
            this.admixRequest.gameObject.SetActive(true);
            yield return new WaitForEndOfFrame();
        }
        else
        {
            // The callback is not cleared on this path.
            this.completedEvent(false);
        }
    }
}
