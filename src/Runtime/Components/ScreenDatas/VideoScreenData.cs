/*
 * Plays a video on a Unity VideoPlayer, from an asset looked up by GUID or from a URL, and draws a
 * control bar under the screen: a timeline strip and a moving time indicator. Awake creates the
 * player and binds the "Timeline" and "TimeIndicator" children. SetAsset, ChangeVideoUrl and
 * AfterDeserialization each set the player's source, looping and optional autoplay, then start a
 * coroutine that waits for the video's dimensions before resizing the screen to its aspect ratio.
 * Update checks isPlaying every frame, sends its changes through a signal connector and moves the
 * indicator during playback. Size changes rebuild the bar meshes, and the collider is extended
 * down over the bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Video;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    public class VideoScreenData : ScreenData
    {
        /// <summary>
        /// Clip means the source came from an asset GUID, which may still resolve to a URL string.
        /// Url means ChangeVideoUrl set the address directly.
        /// </summary>
        public enum VideoScreenTypes : byte
        {
            Url = 0,
            Clip = 1,
        }

        #region Member variables

        // Serializable properties
        [JsonIgnore] public string AssetGuid => m_AssetGuid;
        /// <summary>
        /// Empty by default and set to null by ChangeVideoUrl. GetAssetReferences reports it only
        /// when it is non-empty.
        /// </summary>
        [JsonProperty("AssetGuid")] private string m_AssetGuid = "";

        [JsonIgnore] public VideoScreenTypes VideoScreenType => m_VideoScreenType;
        [JsonProperty("VideoScreenType")] private VideoScreenTypes m_VideoScreenType;

        [JsonIgnore] public string VideoUrl => m_VideoUrl;
        /// <summary>
        /// Holds the normalized text of an absolute URI when the address parses as one, and
        /// otherwise the raw string.
        /// </summary>
        [JsonProperty("VideoUrl")] private string m_VideoUrl;

        [JsonIgnore] public bool IsLooping => m_IsLooping;
        [JsonProperty("IsLooping")] private bool m_IsLooping = false;

        [JsonIgnore] public bool PlayOnStart => m_PlayOnStart;
        [JsonProperty("PlayOnStart")] private bool m_PlayOnStart = false;

        /// <summary>
        /// Reads the player directly, so m_VideoPlayer must already be assigned by Awake, SetAsset
        /// or AfterDeserialization.
        /// </summary>
        [JsonIgnore] public bool IsPlaying => m_VideoPlayer.isPlaying;

        [JsonIgnore] public SignalConnector IsPlayingSignalConnector => m_IsPlayingSignalConnector;
        /// <summary>
        /// Set up in AfterDeserialization. DetectIsPlayingChanges sends the player's isPlaying
        /// value on it each time that value changes.
        /// </summary>
        [JsonProperty("IsPlayingSignalConnector")]
        private SignalConnector m_IsPlayingSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Boolean);

        // Non-serialized vars
        [JsonIgnore] private VideoPlayer m_VideoPlayer;
        [JsonIgnore] private GameObject m_Timeline;
        [JsonIgnore] private GameObject m_TimeIndicator;
        [JsonIgnore] private MeshFilter m_MeshFilterTimeline;
        [JsonIgnore] private MeshFilter m_MeshFilterTimeIndicator;
        [JsonIgnore] private MeshRenderer m_MeshRendererTimeline;
        [JsonIgnore] private MeshRenderer m_MeshRendererTimeIndicator;
        /// <summary>
        /// Non-null while the sizing coroutine runs. Every start site checks it so that only one
        /// such coroutine is running at a time.
        /// </summary>
        [JsonIgnore] private Coroutine m_InitialAdjustScreenCoroutine;
        /// <summary>
        /// Bar height in world units. SetupControlBar and ChangeHeight replace the initial 0.06
        /// with 10% of m_Height.
        /// </summary>
        [JsonIgnore] private float m_HeightControlBar = 0.06f;
        /// <summary>
        /// Fraction of the screen width used both for the indicator's width and for its left
        /// margin.
        /// </summary>
        [JsonIgnore] private const float TIME_INDICATOR_RELATIVE_WIDTH = 0.01f;
        /// <summary>
        /// Holds the last isPlaying value that was seen, so the signal fires only on transitions
        /// and not every frame.
        /// </summary>
        [JsonIgnore] private bool m_VideoPlayerIsPlayingLastValue;

        #endregion

        /// <summary>
        /// playOnAwake is turned off so that playback starts only through PlayOnStart or an
        /// explicit Play. UpdateContentRatio changes nothing here unless the player already reports
        /// a non-zero width and height.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            m_VideoPlayer = this.AddOrGetComponent<VideoPlayer>();
            m_VideoPlayer.playOnAwake = false;
            m_VideoPlayer.loopPointReached += OnLoopPointReached;

            UpdateContentRatio();
            SetupControlBar();
        }

        private void Update()
        {
            // Runs before the null check because it does its own check. It must run every frame,
            // or a transition could be missed.
            DetectIsPlayingChanges();

            if (m_VideoPlayer != null
                && m_VideoPlayer.isPlaying)
            {
                // The indicator moves only while playing. Pause and Stop move it themselves
                // because Update stops doing so once playback halts.
                SetPositionTimeIndicator();
            }
        }

        /// <summary>
        /// Always marks the screen as Clip, even when the GUID resolves to a string and the player
        /// ends up in URL mode.
        /// </summary>
        public void SetAsset(Guid guid)
        {
            m_VideoPlayer = this.AddOrGetComponent<VideoPlayer>();

            m_AssetGuid = guid.ToString();
            m_VideoUrl = null;

            m_VideoScreenType = VideoScreenTypes.Clip;
            object obj = GetObjectFromAssetGuid<object>(m_AssetGuid);
            if (obj is VideoClip)
            {
                m_VideoPlayer.clip = obj as VideoClip;
                m_VideoPlayer.url = null;
                m_VideoPlayer.source = VideoSource.VideoClip;
            }
            else
            {
                m_VideoPlayer.clip = null;
                // Any lookup result that is neither a VideoClip nor a string becomes a null url
                // through the as-cast.
                m_VideoPlayer.url = obj as string;
                m_VideoPlayer.source = VideoSource.Url;
                // For example, a relative path such as "videos/a.mp4" fails the absolute parse and
                // is stored unchanged.
                m_VideoUrl = Uri.TryCreate(obj as string, UriKind.Absolute, out Uri uri) ? uri.ToString() : obj as string;
            }

            // Applied after the source is chosen, and reapplied on every source change so the
            // stored flag and the player agree.
            m_VideoPlayer.isLooping = m_IsLooping;

            if (m_PlayOnStart)
            {
                m_VideoPlayer.Play();
            }

            if (m_InitialAdjustScreenCoroutine == null)
            {
                m_InitialAdjustScreenCoroutine = StartCoroutine(InitialAdjustScreenCoroutine());
            }
        }

        /// <summary>
        /// Rebuilds the player from the restored fields. Clip mode resolves the GUID again, and Url
        /// mode feeds the stored m_VideoUrl back to the player.
        /// </summary>
        public override void AfterDeserialization()
        {
            base.AfterDeserialization();

            m_VideoPlayer = this.AddOrGetComponent<VideoPlayer>();

            if (m_VideoScreenType == VideoScreenTypes.Clip)
            {
                object obj = GetObjectFromAssetGuid<object>(m_AssetGuid);
                if (obj is VideoClip)
                {
                    m_VideoPlayer.clip = obj as VideoClip;
                    m_VideoPlayer.url = null;
                    m_VideoPlayer.source = VideoSource.VideoClip;
                }
                else
                {
                    m_VideoPlayer.clip = null;
                    m_VideoPlayer.url = obj as string;
                    m_VideoPlayer.source = VideoSource.Url;
                    m_VideoUrl = Uri.TryCreate(obj as string, UriKind.Absolute, out Uri uri) ? uri.ToString() : obj as string;
                }
            }
            else
            {
                m_VideoPlayer.clip = null;
                m_VideoPlayer.url = m_VideoUrl;
                m_VideoPlayer.source = VideoSource.Url;
            }

            m_VideoPlayer.isLooping = m_IsLooping;

            if (m_PlayOnStart)
            {
                m_VideoPlayer.Play();
            }

            if (m_InitialAdjustScreenCoroutine == null)
            {
                m_InitialAdjustScreenCoroutine = StartCoroutine(InitialAdjustScreenCoroutine());
            }

            m_IsPlayingSignalConnector.Setup();

            if (m_VideoPlayer != null)
            {
                // Seeded with the player's current state so that DetectIsPlayingChanges reports
                // only later transitions.
                m_VideoPlayerIsPlayingLastValue = m_VideoPlayer.isPlaying;
            }
            else
            {
                m_VideoPlayerIsPlayingLastValue = false;
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when there is no GUID. This is the case for every
        /// screen switched to a URL by ChangeVideoUrl.
        /// </summary>
        public override List<string> GetAssetReferences()
        {
            if (string.IsNullOrEmpty(m_AssetGuid))
            {
                return null;
            }

            List<string> guids = new List<string>();
            guids.Add(m_AssetGuid);
            return guids;
        }

        [System.Runtime.Serialization.OnSerializing]
        internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
        }

        /// <summary>
        /// Needs m_VideoPlayer to be assigned already, because it is used without a check.
        /// </summary>
        public void ChangeVideoUrl(string url)
        {
            // The check compares against the stored value, which may be normalized. An input whose
            // normalized form differs from the raw string configures the player again.
            if (url == m_VideoUrl)
            {
                return;
            }

            m_VideoScreenType = VideoScreenTypes.Url;
            m_VideoUrl = url;
            // Clearing the GUID drops the screen's asset reference, and GetAssetReferences then
            // returns null.
            m_AssetGuid = null;

            m_VideoPlayer.clip = null;
            m_VideoPlayer.url = url;
            m_VideoPlayer.source = VideoSource.Url;
            m_VideoPlayer.isLooping = m_IsLooping;

            if (m_PlayOnStart)
            {
                m_VideoPlayer.Play();
            }

            // The player keeps the raw string, and only the stored copy is normalized.
            m_VideoUrl = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.ToString() : url;
            if (m_InitialAdjustScreenCoroutine == null)
            {
                m_InitialAdjustScreenCoroutine = StartCoroutine(InitialAdjustScreenCoroutine());
            }
        }

        /// <summary>
        /// The bar height follows the height the base call stored. For example, a height of 2 gives
        /// a bar of 0.2, and both bar meshes are then rebuilt.
        /// </summary>
        public override void ChangeHeight(float height, bool ignoreScreenType = false)
        {
            base.ChangeHeight(height, ignoreScreenType);
            m_HeightControlBar = 0.1f * m_Height;
            TransformTimeline();
            ScaleTimeIndicator();
        }

        public override void ChangeWidth(float width, bool ignoreScreenType = false)
        {
            base.ChangeWidth(width, ignoreScreenType);
            TransformTimeline();
            ScaleTimeIndicator();
        }

        /// <summary>
        /// Copies the shadow setting to the bar renderers. Each renderer is skipped if its child
        /// was not found in SetupControlBar.
        /// </summary>
        public override void ChangeHasShadow(bool value)
        {
            base.ChangeHasShadow(value);
            if (value == false)
            {
                if (m_MeshRendererTimeline != null)
                {
                    m_MeshRendererTimeline.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
                if (m_MeshRendererTimeIndicator != null)
                {
                    m_MeshRendererTimeIndicator.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
            else
            {
                if (m_MeshRendererTimeline != null)
                {
                    m_MeshRendererTimeline.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                }
                if (m_MeshRendererTimeIndicator != null)
                {
                    m_MeshRendererTimeIndicator.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                }
            }
        }

        #region Control bar

        public void PlayPause()
        {
            if (m_VideoPlayer == null)
            {
                return;
            }

            if (m_VideoPlayer.isPlaying)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        public void Play()
        {
            if (m_VideoPlayer == null)
            {
                return;
            }
            m_VideoPlayer.Play();
        }

        public void Pause()
        {
            if (m_VideoPlayer == null)
            {
                return;
            }
            // Repositions the indicator at once, because Update moves it only during playback.
            m_VideoPlayer.Pause();

            SetPositionTimeIndicator();
        }

        public void Stop()
        {
            if (m_VideoPlayer == null)
            {
                return;
            }
            // After Stop, the indicator is left at its start offset whenever the player reports
            // frame -1 or zero frames.
            m_VideoPlayer.Stop();

            SetPositionTimeIndicator();
        }

        /// <summary>
        /// Returns without storing the value when there is no player, so m_IsLooping keeps its old
        /// value.
        /// </summary>
        public void ChangeIsLooping(bool value)
        {
            if (m_VideoPlayer == null)
            {
                return;
            }
            m_IsLooping = value;
            m_VideoPlayer.isLooping = value;
        }

        /// <summary>
        /// value is in seconds. When the video is not playing, the player is briefly started,
        /// seeked and paused again, which keeps it paused at the new time.
        /// </summary>
        public void ChangeTime(float value)
        {
            if (IsPlaying)
            {
                m_VideoPlayer.time = value;
            }
            else
            {
                m_VideoPlayer.Play();
                m_VideoPlayer.time = value;
                m_VideoPlayer.Pause();
            }
        }

        /// <summary>
        /// Setting true starts playback immediately. Setting false does not stop a video that is
        /// already playing.
        /// </summary>
        public void ChangePlayOnStart(bool value)
        {
            m_PlayOnStart = value;
            if (m_PlayOnStart)
            {
                Play();
            }
        }

        #endregion

        /// <summary>
        /// Stretches the box to cover the screen plus the bar below it. For example, width 2,
        /// height 1 and bar 0.1 give size (2, 1.1) and center (1, 0.45), so the box spans y from
        /// -0.1 to 1.0.
        /// </summary>
        protected override void ScaleCollider(float width, float height)
        {
            BoxCollider collider = this.AddOrGetComponent<BoxCollider>();
            height += m_HeightControlBar;
            collider.size = new Vector3(width, height, collider.size.z);
            collider.center = new Vector3(width / 2, (height / 2) - m_HeightControlBar, collider.center.z);
        }

        /// <summary>
        /// Only direct children with the exact names are bound. If either child is absent, its
        /// fields stay null and the bar methods return early for it.
        /// </summary>
        private void SetupControlBar()
        {
            m_HeightControlBar = 0.1f * m_Height;
            foreach (Transform child in gameObject.transform)
            {
                if (child.name == "Timeline")
                {
                    m_Timeline = child.gameObject;
                    m_MeshFilterTimeline = m_Timeline.GetComponent<MeshFilter>();
                    if (m_MeshFilterTimeline == null)
                    {
                        m_MeshFilterTimeline = m_Timeline.AddComponent<MeshFilter>();
                    }
                    m_MeshRendererTimeline = m_Timeline.GetComponent<MeshRenderer>();
                    if (m_MeshRendererTimeline == null)
                    {
                        m_MeshRendererTimeline = m_Timeline.AddComponent<MeshRenderer>();
                    }
                    m_MeshRendererTimeline.enabled = true;

                    TransformTimeline();
                }
                else if (child.name == "TimeIndicator")
                {
                    m_TimeIndicator = child.gameObject;
                    m_MeshFilterTimeIndicator = m_TimeIndicator.GetComponent<MeshFilter>();
                    if (m_MeshFilterTimeIndicator == null)
                    {
                        m_MeshFilterTimeIndicator = m_TimeIndicator.AddComponent<MeshFilter>();
                    }
                    m_MeshRendererTimeIndicator = m_TimeIndicator.GetComponent<MeshRenderer>();
                    if (m_MeshRendererTimeIndicator == null)
                    {
                        m_MeshRendererTimeIndicator = m_TimeIndicator.AddComponent<MeshRenderer>();
                    }
                    m_MeshRendererTimeIndicator.enabled = true;

                    ScaleTimeIndicator();
                    SetPositionTimeIndicator();
                }
            }
        }

        /// <summary>
        /// Builds the strip at full width and bar height. It places the strip one bar height below
        /// the screen origin along world axes.
        /// </summary>
        private void TransformTimeline()
        {
            if (m_Timeline == null || m_MeshFilterTimeline == null)
            {
                return;
            }

            GenerateMesh(m_Width, m_HeightControlBar, m_IsDoubleSided, m_ScreenType, m_MeshFilterTimeline);
            m_Timeline.transform.position = gameObject.transform.position + (Vector3.down * m_HeightControlBar);
            // Separates the timeline's plane from the time indicator's plane, which stays at the
            // screen's depth.
            m_Timeline.transform.position += Vector3.forward * 0.001f;
        }

        /// <summary>
        /// The indicator is 1% of the screen width wide, for example 0.02 for a width of 2.
        /// </summary>
        private void ScaleTimeIndicator()
        {
            if (m_TimeIndicator == null || m_MeshFilterTimeIndicator == null)
            {
                return;
            }

            GenerateMesh(m_Width * TIME_INDICATOR_RELATIVE_WIDTH, m_HeightControlBar, m_IsDoubleSided, m_ScreenType, m_MeshFilterTimeIndicator);
        }

        /// <summary>
        /// Starts at a left margin of 1% of the width and then adds the playback fraction of the
        /// remaining span. For width 2 and frame 150 of 300, the margin is 0.02 and the span is 2 -
        /// 0.04 = 1.96, which gives an x offset of 0.02 + 0.98 = 1.0.
        /// </summary>
        private void SetPositionTimeIndicator()
        {
            if (m_TimeIndicator == null || m_VideoPlayer == null)
            {
                return;
            }

            m_TimeIndicator.transform.position = gameObject.transform.position + (Vector3.down * m_HeightControlBar);
            m_TimeIndicator.transform.position += Vector3.right * m_Width * TIME_INDICATOR_RELATIVE_WIDTH;
            // With no valid frame or no frame count, the indicator stays at the margin, and this
            // also avoids a division by zero.
            if (m_VideoPlayer.frame == -1 || m_VideoPlayer.frameCount == 0)
            {
                return;
            }
            float relativePosition = m_VideoPlayer.frame / (float)m_VideoPlayer.frameCount;
            float totalWidth = m_Width - (m_Width * TIME_INDICATOR_RELATIVE_WIDTH * 2);
            m_TimeIndicator.transform.position += Vector3.right * relativePosition * totalWidth;
        }

        #region Events

        private void OnLoopPointReached(VideoPlayer videoPlayer)
        {
        }

        #endregion

        /// <summary>
        /// Skips zero dimensions to avoid dividing by zero. A 1920×1080 video gives a ratio of
        /// about 1.778.
        /// </summary>
        private void UpdateContentRatio()
        {
            if (m_VideoPlayer.width == 0 || m_VideoPlayer.height == 0)
            {
                return;
            }

            m_ContentRatio = (float)m_VideoPlayer.width / (float)m_VideoPlayer.height;
        }

        private void DetectIsPlayingChanges()
        {
            if (m_VideoPlayer == null)
            {
                return;
            }

            if (m_VideoPlayer.isPlaying != m_VideoPlayerIsPlayingLastValue)
            {
                m_VideoPlayerIsPlayingLastValue = m_VideoPlayer.isPlaying;
                m_IsPlayingSignalConnector.SetBool(m_VideoPlayer.isPlaying, true);
            }
        }

        #region Coroutines

        /// <summary>
        /// Polls every frame until the player reports dimensions, then resizes the screen. If no
        /// dimensions ever arrive, the field stays set and later source changes start no new
        /// coroutine.
        /// </summary>
        private IEnumerator InitialAdjustScreenCoroutine()
        {
            yield return new WaitUntil(() =>
            {
                return m_VideoPlayer.width != 0 && m_VideoPlayer.height != 0;
            });

            UpdateContentRatio();
            AdjustSize();

            m_InitialAdjustScreenCoroutine = null;
        }

        #endregion
    }
}
