/*
 * Keeps a serialized visibility flag and applies it by activating or deactivating the GameObject.
 * After deserialization it restores that state and subscribes to boolean signals, so incoming
 * values switch visibility on or off.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    public class VisibilityData : DataComponentBase
    {
        [JsonIgnore] public bool IsVisible => m_IsVisible;
        [JsonProperty("IsVisible")] private bool m_IsVisible = true;

        [JsonIgnore] public SignalConnector IsVisibleSignalConnector => m_IsVisibleSignalConnector;
        [JsonProperty("IsVisibleSignalConnector")]
        private SignalConnector m_IsVisibleSignalConnector = new SignalConnector(SignalTypes.Boolean, SignalTypes.Unknown);

        [System.Runtime.Serialization.OnSerializing]
        internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
        }

        public void ChangeVisibility(bool isVisible)
        {
            m_IsVisible = isVisible;
            // Deactivating the GameObject also stops Update on its components until it is
            // activated again.
            gameObject.SetActive(isVisible);
        }

        public override List<string> GetAssetReferences()
        {
            return null;
        }

        public override void AfterDeserialization()
        {
            gameObject.SetActive(m_IsVisible);
            m_IsVisibleSignalConnector.Setup();
            // Removing the handler before adding it keeps repeated AfterDeserialization calls from
            // subscribing twice.
            m_IsVisibleSignalConnector.IncomingBoolActions -= ChangeVisibility;
            m_IsVisibleSignalConnector.IncomingBoolActions += ChangeVisibility;
        }

        /// <summary>
        /// Adapts the signal's old and new values to ChangeVisibility, and only the new value is
        /// used.
        /// </summary>
        private void ChangeVisibility(bool oldValue, bool newValue)
        {
            ChangeVisibility(newValue);
        }
    }
}
