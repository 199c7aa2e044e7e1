/*
 * Typed signal value with a change event. ChangeValue always stores the new value, then raises
 * OnValueChanged(old, new) if AlwaysInvoke is set or object.Equals finds the two differ; with
 * AlwaysInvoke off, setting 3 twice fires once.
 */
using System;
using Newtonsoft.Json;
using WorldBuilder.Core;

namespace WorldBuilder.Signals
{
    [System.Serializable]
    public abstract class GenericSignal<T> : SignalBase
    {
        [JsonProperty("Value")]
        private T m_Value;
        
        [JsonIgnore]
        public T Value => m_Value;
        
        
        [JsonProperty("DefaultValue")]
        private T m_DefaultValue;

        public event Action<T, T> OnValueChanged;

        public void ChangeValue(T value)
        {
            T oldValue = m_Value;
            m_Value = value;
            if (m_AlwaysInvoke || !Equals(oldValue, m_Value))
            {
                OnValueChanged?.Invoke(oldValue, m_Value);
            }
        }
    }
}
