// Stand-in for AVPro Video's MediaPlayer: a plain player of a set length (no decoding) that raises
// FirstFrameReady in its first frame while active and FinishedPlaying at the end.
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode { None }

    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { FirstFrameReady, FinishedPlaying }
    }

    public interface IMediaControl
    {
        void SeekFast(float timeMs);
        float GetCurrentTimeMs();
    }

    public class MediaPlayer : MonoBehaviour, IMediaControl
    {
        /// <summary>The video's length in milliseconds.</summary>
        public float durationMs = 60000;
        float timeMs;
        bool firstFrame, finished;
        MediaPlayerEvent events;

        public MediaPlayerEvent Events { get { return events ?? (events = new MediaPlayerEvent()); } }
        public IMediaControl Control { get { return this; } }

        public void SeekFast(float ms)
        {
            timeMs = ms;
            finished = false;
        }

        public float GetCurrentTimeMs() { return timeMs; }

        void Update()
        {
            if (!firstFrame)
            {
                firstFrame = true;
                Events.Invoke(this, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
                return;
            }
            if (finished) return;
            timeMs += Time.deltaTime * 1000;
            if (timeMs >= durationMs)
            {
                timeMs = durationMs;
                finished = true;
                Events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
            }
        }
    }
}
