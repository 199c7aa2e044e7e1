// Stand-in for the Unity engine (UnityEngine, UnityEngine.Video): audio and video are devices, so these only
// keep time with the frames; nothing is decoded or heard. Not Unity's code: written from the project's calls.
using UnityEngine.Video;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = lengthSamples / (float)frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        private bool m_IsPaused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float time { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (!m_IsPaused)
            {
                time = 0;
            }
            m_IsPaused = false;
            isPlaying = clip != null;
        }

        public void Pause()
        {
            m_IsPaused = isPlaying || m_IsPaused;
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            m_IsPaused = false;
            time = 0;
        }

        // While playing, time runs with the frames; at the clip's end the source stops unless it loops
        private void Update()
        {
            if (!isPlaying)
            {
                return;
            }
            time += Time.deltaTime;
            if (time < clip.length)
            {
                return;
            }
            if (loop && clip.length > 0)
            {
                time %= clip.length;
            }
            else
            {
                Stop();
            }
        }
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip,
        Url
    }

    // The host gives a clip its size and frames
    public class VideoClip : Object
    {
        public uint width { get; set; }
        public uint height { get; set; }
        public ulong frameCount { get; set; }
        public double frameRate { get; set; }
        public double length => frameRate > 0 ? frameCount / frameRate : 0;
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private bool m_IsPaused;

        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }
        public string url { get; set; }
        public VideoSource source { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool isPlaying { get; private set; }
        public double time { get; set; }

        // A url gives no size and no frames: nothing decodes video here
        private bool HasClip => source == VideoSource.VideoClip && clip != null;
        public long frame => HasClip ? (long)(time * clip.frameRate) : -1;
        public ulong frameCount => HasClip ? clip.frameCount : 0;
        public uint width => HasClip ? clip.width : 0;
        public uint height => HasClip ? clip.height : 0;

        public void Play()
        {
            if (!m_IsPaused)
            {
                time = 0;
            }
            m_IsPaused = false;
            isPlaying = HasClip || (source == VideoSource.Url && !string.IsNullOrEmpty(url));
        }

        public void Pause()
        {
            m_IsPaused = isPlaying || m_IsPaused;
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            m_IsPaused = false;
            time = 0;
        }

        // Frames run with the time; at the end loopPointReached is raised and the player wraps or stops
        private void Update()
        {
            if (!isPlaying)
            {
                return;
            }
            time += Time.deltaTime;
            if (!HasClip || time < clip.length)
            {
                return;
            }
            loopPointReached?.Invoke(this);
            if (isLooping)
            {
                time -= clip.length;
            }
            else
            {
                Stop();
            }
        }
    }
}
