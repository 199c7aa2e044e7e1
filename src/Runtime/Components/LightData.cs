/*
 * Copies a set of serialized light settings onto a Unity Light on the same object and lets them
 * change at run time. Awake and AfterDeserialization both push every stored value into the Light.
 * AfterDeserialization also connects two signal connectors. Float and int signals on the range
 * connector, and float, int and bool signals on the intensity connector, go to private overloads
 * that keep the new value and ignore the old one. Each public Change method sets the stored field
 * and the Light together, so the serialized values match what is shown.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Gizmos;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    public class LightData : DataComponentBase
    {
        [JsonProperty("Color")]private Color m_Color = Color.white;
        [JsonProperty("Range")]private float m_Range = 10.0f;
        /// <summary>
        /// The range connector is built to take int and float signals; the intensity connector
        /// below also takes booleans.
        /// </summary>
        [JsonProperty("RangeSignalConnector")] private SignalConnector m_RangeSignalConnector = new SignalConnector(SignalTypes.Int | SignalTypes.Float, SignalTypes.Unknown);
        [JsonProperty("Intensity")]private float m_Intensity = 1.0f;
        [JsonProperty("IntensitySignalConnector")] private SignalConnector m_IntensitySignalConnector = new SignalConnector(SignalTypes.Boolean | SignalTypes.Int | SignalTypes.Float, SignalTypes.Unknown);
        [JsonProperty("IsShadowEnabled")]private bool m_IsShadowEnabled = true;

        [JsonIgnore]private Light m_Light;

        [JsonIgnore]public Color Color { get { return m_Color; } }
        [JsonIgnore]public float Range { get { return m_Range; } }
        [JsonIgnore]public SignalConnector RangeSignalConnector { get { return m_RangeSignalConnector; } }
        [JsonIgnore]public float Intensity { get { return m_Intensity; } }
        [JsonIgnore]public SignalConnector IntensitySignalConnector { get { return m_IntensitySignalConnector; } }
        [JsonIgnore]public bool IsShadowEnabled { get { return m_IsShadowEnabled; } }

        private void Awake()
        {
            m_Light = AddOrGetComponent<Light>();
            m_Light.color = m_Color;
            m_Light.range = m_Range;
            m_Light.intensity = m_Intensity;
            // Enabled shadows always map to soft shadows; there is no setting here for hard
            // shadows.
            m_Light.shadows = m_IsShadowEnabled ? LightShadows.Soft : LightShadows.None;
            // A gizmo is only spawned when a spawner instance exists.
            GizmoSpawner.Instance?.SpawnGizmo(this);
        }

        public void ChangeColor(Color color)
        {
            m_Color = color;
            // This needs m_Light, which only Awake or AfterDeserialization assign.
            m_Light.color = color;
        }

        public void ChangeRange(float range)
        {
            m_Range = range;
            m_Light.range = range;
        }

        public void ChangeIntensity(float intensity)
        {
            m_Intensity = intensity;
            m_Light.intensity = intensity;
        }

        public void ChangeIsShadowEnabled(bool isShadowEnabled)
        {
            m_IsShadowEnabled = isShadowEnabled;
            m_Light.shadows = isShadowEnabled ? LightShadows.Soft : LightShadows.None;
        }

        /// <summary>
        /// Returns null rather than an empty list, so callers must handle null.
        /// </summary>
        public override List<string> GetAssetReferences()
        {
            return null;
        }

        public override void AfterDeserialization()
        {
            m_Light = AddOrGetComponent<Light>();
            m_Light.color = m_Color;
            m_Light.range = m_Range;
            m_Light.intensity = m_Intensity;
            m_Light.shadows = m_IsShadowEnabled ? LightShadows.Soft : LightShadows.None;
            m_RangeSignalConnector.Setup();
            // Each handler is removed before it is added, so running AfterDeserialization again
            // leaves one subscription, not two.
            m_RangeSignalConnector.IncomingFloatActions -= ChangeRange;
            m_RangeSignalConnector.IncomingFloatActions += ChangeRange;
            m_RangeSignalConnector.IncomingIntActions -= ChangeRange;
            m_RangeSignalConnector.IncomingIntActions += ChangeRange;
            m_IntensitySignalConnector.Setup();
            m_IntensitySignalConnector.IncomingFloatActions -= ChangeIntensity;
            m_IntensitySignalConnector.IncomingFloatActions += ChangeIntensity;
            m_IntensitySignalConnector.IncomingIntActions -= ChangeIntensity;
            m_IntensitySignalConnector.IncomingIntActions += ChangeIntensity;
            m_IntensitySignalConnector.IncomingBoolActions -= ChangeIntensity;
            m_IntensitySignalConnector.IncomingBoolActions += ChangeIntensity;
        }

        /// <summary>
        /// The old value from the signal is ignored; only the new one is applied.
        /// </summary>
        private void ChangeRange(float oldValue, float newValue)
        {
            ChangeRange(newValue);
        }

        private void ChangeRange(int oldValue, int newValue)
        {
            ChangeRange( (float) newValue);
        }

        private void ChangeIntensity(float oldValue, float newValue)
        {
            ChangeIntensity(newValue);
        }

        private void ChangeIntensity(int oldValue, int newValue)
        {
            ChangeIntensity((float) newValue);
        }

        /// <summary>
        /// A boolean signal switches the intensity between 1 and 0; any intensity set earlier is
        /// lost on the next true.
        /// </summary>
        private void ChangeIntensity(bool oldValue, bool newValue)
        {
            if(newValue)
            {
                ChangeIntensity(1f);
            } else
            {
                ChangeIntensity(0f);
            }
        }
    }
}
