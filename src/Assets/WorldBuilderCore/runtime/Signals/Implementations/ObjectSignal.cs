/*
 * Signal referring to a scene object by its GUID string, starting at Guid.Empty; Value looks the
 * object up through ObjectManager on every read. ChangeValue resolves the old object before
 * overwriting the GUID, then raises OnValueChanged unless AlwaysInvoke is off and != finds both
 * the same.
 */
using System;
using Newtonsoft.Json;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Signals
{
	[System.Serializable]
	public class ObjectSignal : SignalBase
	{
		[JsonProperty("Value")]
		private string m_Value;
        
		[JsonProperty("DefaultValue")]
		private string m_DefaultValue;

		[JsonIgnore]
		public ObjectIdentifierData Value => ObjectManager.Instance.GetObjectIdentifierData(m_Value);
        
		public event Action<ObjectIdentifierData, ObjectIdentifierData> OnValueChanged;
		
		public ObjectSignal()
		{
			m_Value = Guid.Empty.ToString();
			m_DefaultValue = Guid.Empty.ToString();
		}
		public override SignalTypes SignalType => SignalTypes.Object;

		public void ChangeValue(ObjectIdentifierData value)
		{
			ObjectIdentifierData oldValue = Value;
			m_Value = value.GuidString;
			if (m_AlwaysInvoke || oldValue != value)
			{
				OnValueChanged?.Invoke(oldValue, value);
			}
		}
	}
}
