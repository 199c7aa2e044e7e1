/*
 * Shared state of every signal: a name, an identity GUID, the AlwaysInvoke flag and the SignalType
 * tag that connectors switch on before casting. Each instance gets a fresh GUID; serialization
 * copies it into m_IdAsString, and deserialization parses that back, replacing the fresh one.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using WorldBuilder.Core;

namespace WorldBuilder.Signals
{
    [System.Serializable]
    public abstract class SignalBase
    {
        [JsonProperty("Name")]
        private string m_Name = "";

        [JsonProperty("Guid")]
        private string m_IdAsString;

        private Guid m_Id = Guid.NewGuid();
        [JsonIgnore]
        public Guid Id => m_Id;

        [JsonProperty("AlwaysInvoke")]
        protected bool m_AlwaysInvoke = true;

        [JsonIgnore]
        public string Name => m_Name;

        [JsonIgnore]
        public abstract SignalTypes SignalType { get; }

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            m_IdAsString = m_Id.ToString();
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            m_Id = Guid.Parse(m_IdAsString);
        }
    }
}
