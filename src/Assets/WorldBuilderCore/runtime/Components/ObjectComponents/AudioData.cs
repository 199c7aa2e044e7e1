/*
 * Drives a Unity AudioSource for one audio asset chosen by GUID, and keeps its looping,
 * play-on-start and volume settings in JSON. Awake gets the AudioSource and spawns a gizmo. After
 * loading, AfterDeserialization resolves the clip through SetAsset, sets up both signal connectors
 * and subscribes volume changes. Every frame, Update compares the source's playing state with the
 * last one seen and sends each transition out as a signal. The Change methods write both the
 * stored setting and the live AudioSource.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Gizmos;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    public class AudioData : DataComponentBase
    {
        /// <summary>
        /// Kept as text for JSON. A non-empty value is parsed with Guid.Parse on load, so it must
        /// be a well-formed GUID or loading throws.
        /// </summary>
        [JsonProperty("AssetGuid")]
        private string m_AssetGuid;

        [JsonProperty("IsLooping")] 
        private bool m_IsLooping;

        [JsonProperty("PlayOnStart")]
        private bool m_PlayOnStart;

        [JsonProperty("Volume")] 
        private float m_Volume = 1.0f;
        
        /// <summary>
        /// Takes float signals in and sends nothing out; AfterDeserialization routes incoming float
        /// changes to ChangeVolume.
        /// </summary>
        [JsonProperty("VolumeSignalConnector")] 
        private SignalConnector m_VolumeSignalConnector =
            new SignalConnector(SignalTypes.Float, SignalTypes.Unknown);

        /// <summary>
        /// Sends the playing state out as a boolean, fed from DetectIsPlayingChanges; nothing comes
        /// in.
        /// </summary>
        [JsonProperty("IsPlayingSignalConnector")]
        private SignalConnector m_IsPlayingSignalConnector =
            new SignalConnector(SignalTypes.Unknown, SignalTypes.Boolean);

        [JsonIgnore] 
        private AudioSource m_AudioSource;
        [JsonIgnore]
        private bool m_AudioSourceIsPlayingLastValue;

        [JsonIgnore] 
        public string AssetGuid => m_AssetGuid;
        [JsonIgnore] 
        public bool IsLooping => m_IsLooping;
        [JsonIgnore] 
        public bool PlayOnStart => m_PlayOnStart;
        [JsonIgnore] 
        public float Volume => m_Volume;

        [JsonIgnore]
        public SignalConnector VolumeSignalConnector => m_VolumeSignalConnector;

        [JsonIgnore]
        public bool IsPlaying => m_AudioSource.isPlaying;
        [JsonIgnore]
        public SignalConnector IsPlayingSignalConnector => m_IsPlayingSignalConnector;

        protected void Awake()
        {
            m_AudioSource = this.AddOrGetComponent<AudioSource>();

            // Skipped when no GizmoSpawner instance exists.
            GizmoSpawner.Instance?.SpawnGizmo(this);
        }
        
        private void Update()
        {
            DetectIsPlayingChanges();
        }

        /// <summary>
        /// Returns null, not an empty list, when no clip is set; otherwise it returns a
        /// single-entry list.
        /// </summary>
        public override List<string> GetAssetReferences()
        {
            if (string.IsNullOrEmpty(m_AssetGuid)) return null;
            List<string> assetReferences = new List<string>();
            assetReferences.Add(m_AssetGuid);
            return assetReferences;
        }

        public override void AfterDeserialization()
        {
           if (!string.IsNullOrEmpty(m_AssetGuid))
           {
               SetAsset(Guid.Parse(m_AssetGuid));
           }
           
           m_IsPlayingSignalConnector.Setup();
           
           // Seeding from the current state keeps the first Update from reporting a change that
           // already happened here, such as playback started by SetAsset.
           if (m_AudioSource != null)
           {
               m_AudioSourceIsPlayingLastValue = m_AudioSource.isPlaying;
           }
           else
           {
               m_AudioSourceIsPlayingLastValue = false;
           }
           
           m_VolumeSignalConnector.Setup();
           // Removing first leaves exactly one subscription even if AfterDeserialization runs more
           // than once.
           m_VolumeSignalConnector.IncomingFloatActions -= ChangeVolume;
           m_VolumeSignalConnector.IncomingFloatActions += ChangeVolume;
        }

        public void Play()
        {
            m_AudioSource?.Play();
        }

        public void Stop()
        {
            m_AudioSource?.Stop();
        }

        public void Pause()
        {
            m_AudioSource?.Pause();
        }

        public void SetAsset(Guid id)
        {
            m_AssetGuid = id.ToString();
            AudioClip audioClip = this.GetObjectFromAssetGuid<AudioClip>(m_AssetGuid);
            m_AudioSource = this.AddOrGetComponent<AudioSource>();
            m_AudioSource.clip = audioClip;
            m_AudioSource.volume = m_Volume;
            m_AudioSource.loop = m_IsLooping;
            if (m_PlayOnStart)
            {
                m_AudioSource.Play();
            }
        }

        public void ChangePlayOnStart(bool value)
        {
            m_PlayOnStart = value;
            // Turning the flag on starts playback at once; turning it off leaves current playback
            // running.
            if (m_PlayOnStart)
            {
                Play();
            }
        }

        public void ChangeIsLooping(bool value)
        {
            m_IsLooping = value;
            m_AudioSource.loop = m_IsLooping;
        }

        public void ChangeVolume(float value)
        {
            m_Volume = value;
            m_AudioSource.volume = m_Volume;
        }

        public void ChangeTime(float value)
        {
            // When not playing, the source is started, moved to the time and paused, so it ends
            // paused at that position and the next Update still sees isPlaying as false.
            if (IsPlaying)
            {
                m_AudioSource.time = value;
            }
            else
            {
                m_AudioSource.Play();
                m_AudioSource.time = value;
                m_AudioSource.Pause();
            }
        }
        
        /// <summary>
        /// Matches the (old, new) signature of IncomingFloatActions; the old value is ignored.
        /// </summary>
        private void ChangeVolume(float oldValue, float newValue)
        {
            ChangeVolume(newValue);
        }

        private void DetectIsPlayingChanges()
        {
            if (m_AudioSource == null) return;
            if (m_AudioSource.isPlaying != m_AudioSourceIsPlayingLastValue)
            {
                m_AudioSourceIsPlayingLastValue = m_AudioSource.isPlaying;
                // SetBool fans out by default, so outgoing int and float signals also get 1 or 0,
                // and string signals get "True" or "False".
                m_IsPlayingSignalConnector.SetBool(m_AudioSource.isPlaying);
            }
        }
    }
}
