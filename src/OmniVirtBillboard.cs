/*
 * Wraps an OmniVirt billboard ad as a provider. Init reads a numeric ad id from the build profile,
 * creates the OmniVirt ad and an instance of the render plane. LoadAd activates the object and
 * asks OmniVirt to render into that plane. OnStateChange turns the first Success or Failed state
 * into the stored callback and then unsubscribes.
 */
using LORDAVIO.Ads.Behaviours;
using OmniVirt;
using System;
using UnityEngine;

public class OmniVirtBillboard : BillboardAdProvider
{
    public GameObject renderPlane;
    private OmniVirt.BillboardAd omniVirtBillboard;
    public Action<bool> completedEvent;

    public override int Init(LORDAVIO.Ads.Behaviours.BillboardAd container)
    {
        int r = 0;
        // A missing or non-numeric id returns -1 and leaves omniVirtBillboard null, so a later
        // LoadAd does nothing and never calls its callback.
        if (!string.IsNullOrEmpty(CoreX.CxApi.Settings.BuildProfile.omnivirtBillboard))
        {
            if (int.TryParse(CoreX.CxApi.Settings.BuildProfile.omnivirtBillboard, out r))
            {
                this.omniVirtBillboard = new OmniVirt.BillboardAd(r);
                this.omniVirtBillboard.AdStatusChanged += OnStateChange;
                // The field is replaced by the instantiated child, and that instance is placed at
                // the origin, turned 180 degrees around Y and scaled by 5.
                this.renderPlane = Instantiate<GameObject>(this.renderPlane, this.transform);
                this.renderPlane.transform.localPosition = Vector3.zero;
                this.renderPlane.transform.localEulerAngles = new Vector3(0, 180, 0);
                this.renderPlane.transform.localScale = new Vector3(5, 5, 5);
                return GetCpmConfig(2);
            }
        }
        return (-1);
    }

    private void OnStateChange()
    {
        // States other than Success and Failed are ignored, and the handler stays subscribed.
        if (this.omniVirtBillboard.adState == OmniVirt.AdState.Success)
        {
            this.omniVirtBillboard.AdStatusChanged -= OnStateChange;
            if (completedEvent != null)
            {
                this.completedEvent(true);
            }
            this.completedEvent = null;
        }
        else if (this.omniVirtBillboard.adState == OmniVirt.AdState.Failed)
        {
            this.omniVirtBillboard.AdStatusChanged -= OnStateChange;
            if (completedEvent != null)
            {
                this.completedEvent(false);
            }
            this.completedEvent = null;
            // A failed ad also hides the billboard object.
            this.gameObject.SetActive(false);
        }
    }

    public override void LoadAd(Action<bool> completed)
    {
        if (this.omniVirtBillboard != null)
        {
            this.gameObject.SetActive(true);
            this.completedEvent = completed;
            // Removing before adding keeps exactly one subscription, whether Init's handler is
            // still attached or a finished load has removed it.
            this.omniVirtBillboard.AdStatusChanged -= OnStateChange;
            this.omniVirtBillboard.AdStatusChanged += OnStateChange;
            this.omniVirtBillboard.LoadAd(renderPlane);
        }
    }

    public override bool IsInteractable()
    {
        return false;
    }

    public override string GetProviderName()
    {
        return "omnivirt";
    }
}
