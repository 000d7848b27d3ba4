/*
 * Wraps Anzu as a billboard provider and hands placement details to the AnzuBillboardTexture on
 * the same object. Init fails with -1 when the build profile has no Anzu app key. LoadAd only
 * stores the callback and activates the object. The texture component reports the result by
 * calling completedEvent.
 */
using LORDAVIO.Ads.Behaviours;
using System;
using UnityEngine;

public class AnzuBillboard : BillboardAdProvider
{
    private AnzuBillboardTexture anzuBillboardTexture;
    public System.Action<bool> completedEvent;
    private bool _interactable = true;

    public override int Init(BillboardAd container)
    {
        if (string.IsNullOrEmpty(CoreX.CxApi.Settings.BuildProfile.anzuAppKey))
        {
            return (-1);
        }
        this.anzuBillboardTexture = this.GetComponent<AnzuBillboardTexture>();
        this.anzuBillboardTexture.Init(this, container.placementTag, container.allowVideo, container.allowInteraction);
        this._interactable = container.allowInteraction;
        return GetCpmConfig(3);
    }

    public override void LoadAd(Action<bool> completed)
    {
        this.completedEvent = completed;
        this.gameObject.SetActive(true);
    }

    public override bool IsInteractable()
    {
        // Clicks need both the container's permission and the texture's own clickable state.
        return this._interactable && this.anzuBillboardTexture.IsClickable();
    }

    public override string GetProviderName()
    {
        return "anzu";
    }
}
