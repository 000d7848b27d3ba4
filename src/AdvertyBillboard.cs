/*
 * Connects an Adverty unit to the BillboardAdProvider contract. While the component is enabled it
 * listens to the global AdvertyEvents activation events, and it keeps only those for its own unit.
 * Init takes the unit from the container and returns -1 when there is none. LoadAd stores the
 * callback and activates the unit when IsRequiredMode holds, or reports false right away. The
 * first matching event answers the callback once and then clears it.
 */
using Adverty;
using LORDAVIO.Ads.Behaviours;
using System;
using System.Collections;
using UnityEngine;

public class AdvertyBillboard : BillboardAdProvider
{
    private Unit advertyUnit;
    public System.Action<bool> completedEvent;
    private void OnEnable()
    {
        // These events are static and fire for every unit, which is why each handler compares the
        // unit with advertyUnit.
        AdvertyEvents.UnitActivatedEvent += OnLoadedUnit;
        AdvertyEvents.UnitFailedActivationEvent += OnFailedUnit;
    }

    private void OnDisable()
    {
        AdvertyEvents.UnitActivatedEvent -= OnLoadedUnit;
        AdvertyEvents.UnitFailedActivationEvent -= OnFailedUnit;
    }

    private void OnLoadedUnit(Unit u)
    {
        if (completedEvent != null && u == advertyUnit)
        {
            completedEvent(true);
            completedEvent = null;
        }
    }

    private void OnFailedUnit(Unit u)
    {
        if (completedEvent != null && u == advertyUnit)
        {
            // Hiding this object triggers OnDisable, which unsubscribes both handlers before the
            // callback is invoked.
            advertyUnit.gameObject.SetActive(false);
            this.gameObject.SetActive(false);
            completedEvent(false);
            completedEvent = null;
        }
    }

    public override int Init(BillboardAd container)
    {
        this.advertyUnit = container.adverty;
        if (advertyUnit == null)
        {
            return (-1);
        }
        this.gameObject.SetActive(true);
        return GetCpmConfig(8);
    }

    public override bool RequiresAdLabel()
    {
        return false;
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
        return "adverty";
    }

    /// <summary>
    /// True only when VR enabled and mode switching differ, as in the AdMix provider.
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
            this.advertyUnit.gameObject.SetActive(true);
            yield return new WaitForEndOfFrame();
        }
        else
        {
            this.completedEvent(false);
        }
    }
}
