// Stand-in for the Anzu SDK's animated texture. The ad service is not rebuilt: once enabled it
// plays an ad for its channel when the host's AnimatedTexture.fill is true, reports the placement
// empty when false, and the fallback timeout when null.
using UnityEngine;

namespace anzu
{
    public class AnimatedTexture : MonoBehaviour
    {
        public static bool? fill = true;
        public static bool clickable;
        public string channelName;
        public string channelTags;
        public bool allowsVideos;
        public bool allowsInteractive;
        bool _playing;

        void OnEnable()
        {
            Debug.Log("[anzu] request " + channelName + " tags " + channelTags);
            _playing = fill == true;
            if (fill == true) OnPlaybackInitiated();
            else if (fill == false) OnPlacementEmptyEvent(0);
            else OnFallbackTimeoutEvent();
        }

        public virtual void OnPlacementEmptyEvent(int index)
        {
        }

        public virtual void OnFallbackTimeoutEvent()
        {
        }

        public virtual void OnPlaybackInitiated()
        {
        }

        public bool IsClickable()
        {
            return _playing && allowsInteractive && clickable;
        }

        public void Interact(int index)
        {
            Debug.Log("[anzu] interact " + channelName);
        }
    }
}
