/*
 * Extends the Anzu animated texture to serve one billboard. Init builds the channel from the scene
 * and the options, and hides the click button. Playback reports success, while an empty placement
 * or a fallback timeout reports failure. NotifyEvent makes sure only the first of these reaches
 * the owning AnzuBillboard.
 */
using System.Collections;
using anzu;
using UnityEngine;
using UnityEngine.UI;

public class AnzuBillboardTexture : AnimatedTexture
{
    private AnzuBillboard _anzuBillboard;
    public Button clickButton;
    private bool eventFired;
    private bool _interactionsAllowed;
    public void Init(AnzuBillboard anzuBillboard, string placementTag, bool vidAllowed, bool allowInteraction)
    {
        // The channel name is the active scene name with "V" added when video is allowed and "I"
        // added when interaction is allowed; for example, scene "Lobby" with both allowed gives
        // "LobbyVI".
        var chanName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        if (vidAllowed) chanName = chanName + "V";
        if (allowInteraction) chanName = chanName + "I";
        this._anzuBillboard = anzuBillboard;
        this.channelName = chanName;
        this.channelTags = placementTag;
        this.allowsVideos = vidAllowed;
        this.allowsInteractive = allowInteraction;
        this._interactionsAllowed = allowInteraction;
        this.clickButton.gameObject.SetActive(false);
    }
    public override void OnPlacementEmptyEvent(int index)
    {
        base.OnPlacementEmptyEvent(index);
        Debug.Log("$$$$$$$$$$$$$$$$$$$$$$$$$$$ANZU EMPTY");
        NotifyEvent(false);
    }
    public override void OnFallbackTimeoutEvent()
    {
        base.OnFallbackTimeoutEvent();
        Debug.Log("$$$$$$$$$$$$$$$$$$$$$$$$$$$ANZU TIMEOUT");
        NotifyEvent(false);
    }

    public override void OnPlaybackInitiated()
    {
        base.OnPlaybackInitiated();
        NotifyEvent(true);
        if (_interactionsAllowed)
        {
            StartCoroutine(this.CheckClickable());
        }
        Debug.Log("$$$$$$$$$$$$$$$$$$$$$$$$$$$ANZU PLAYBACK");
    }

    private IEnumerator CheckClickable()
    {
        // The clickable state is read after a real-time delay of 0.1 seconds, which ignores
        // Time.timeScale.
        yield return new WaitForSecondsRealtime(0.1f);
        if (CoreX.CxApi.VR.IsVREnabled())
        {
            // The button is scaled to 70 percent when VR is enabled and to full size otherwise.
            clickButton.GetComponent<RectTransform>().localScale = new Vector3(0.7f, 0.7f, 0.7f);
        }
        else
        {
            clickButton.GetComponent<RectTransform>().localScale = Vector3.one;
        }
        this.clickButton.gameObject.SetActive(this.IsClickable());
    }
    private void NotifyEvent(bool success)
    {
        // eventFired is never reset, so after one success or failure, later empty, timeout or
        // playback events do not reach the billboard.
        if (!eventFired)
        {
            eventFired = true;
            if (!success)
            {
                // On failure this object is deactivated before the billboard is told.
                this.gameObject.SetActive(false);
            }
            _anzuBillboard.completedEvent(success);
        }
    }

    public void OnClick()
    {
        Interact(0);
    }
}
