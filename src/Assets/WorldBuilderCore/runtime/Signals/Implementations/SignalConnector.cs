/*
 * Links one component to signals listed by GUID. Setup resolves each GUID through SignalsManager:
 * incoming signals get their change events forwarded to this connector's typed events, and
 * outgoing ones are sorted into typed lists that the Set methods write to. Setup therefore has to
 * run after those signals are known to SignalsManager. The bool, int, float and string setters
 * also convert the value and write it to the other three types' outgoing signals; objects go only
 * to object signals.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.Core.Components;
using WorldBuilder.Misc;

namespace WorldBuilder.Signals {

    [System.Serializable]
    public class SignalConnector {
        /// <summary>
        /// Each entry is parsed with Guid.Parse during Setup, so a malformed string throws there.
        /// </summary>
        [JsonProperty("IncomingSignalGuids")]
        private HashSet<string> m_IncomingSignalGuids = new();

        [JsonProperty("OutgoingSignalGuids")]
        private HashSet<string> m_OutgoingSignalGuids = new();

        [JsonProperty("AllowedIncomingTypes")]
        private SignalTypes m_AllowedIncomingTypes;

        [JsonProperty("AllowedOutgoingTypes")]
        private SignalTypes m_AllowedOutgoingTypes;

        /// <summary>
        /// Resolved outgoing signals grouped by type, rebuilt from m_OutgoingSignalGuids on every
        /// Setup.
        /// </summary>
        private List<BoolSignal> m_OutgoingBooleanSignals = new();
        private List<IntSignal> m_OutgoingIntSignals = new();
        private List<FloatSignal> m_OutgoingFloatSignals = new();
        private List<StringSignal> m_OutgoingStringSignals = new();
        private List<ObjectSignal> m_OutgoingObjectSignals = new();

        private Action<string, string> IncomingStringActions;
        private Action<ObjectIdentifierData, ObjectIdentifierData> IncomingObjectActions;

        /// <summary>
        /// Handlers get (old, new) whenever any incoming signal of that type changes; several
        /// incoming signals of one type all feed the same event.
        /// </summary>
        public event Action<bool, bool> IncomingBoolActions;
        public event Action<int, int> IncomingIntActions;
        public event Action<float, float> IncomingFloatActions;

        public SignalConnector() {
        }

        public SignalConnector(SignalTypes incomingTypes, SignalTypes outgoingTypes) {
            m_AllowedIncomingTypes = incomingTypes;
            m_AllowedOutgoingTypes = outgoingTypes;
        }

        /// <summary>
        /// Can run repeatedly: incoming handlers are removed before being added, and outgoing lists
        /// are cleared before being refilled.
        /// </summary>
        public void Setup() {
            SetupIncoming();
            SetupOutgoing();
        }

        /// <summary>
        /// With setAll, the value is also converted and written to outgoing int, float and string
        /// signals; for example, SetBool(true) sends 1, 1.0 and "True".
        /// </summary>
        public void SetBool(bool value, bool setAll = true) {
            foreach (BoolSignal signal in m_OutgoingBooleanSignals) {
                signal.ChangeValue(value);
            }

            if (setAll)
            {
                // Passing false stops the fan-out after one level; with true, SetInt would call
                // SetBool again and recurse without end.
                SetInt(value ? 1 : 0, false);
                SetFloat(value ? 1.0f : 0, false);
                SetString(value.ToString(), false);
            }
        }

        public void SetInt(int value, bool setAll = true) {
            foreach (IntSignal signal in m_OutgoingIntSignals) {
                signal.ChangeValue(value);
            }

            if (setAll)
            {
                // Only exactly 1 counts as true, so SetInt(5) sends false, 5.0 and "5".
                SetBool(value == 1, false);
                SetFloat(value, false);
                SetString(value.ToString(), false);
            }
        }

        public void SetFloat(float value, bool setAll = true) {
            foreach (FloatSignal signal in m_OutgoingFloatSignals) {
                signal.ChangeValue(value);
            }

            if (setAll)
            {
                // The cast truncates toward zero, so SetFloat(2.7f) sends false, 2 and 2.7
                // formatted with the current culture.
                SetBool(value == 1.0f, false);
                SetInt((int)value, false);
                SetString(value.ToString(), false);
            }
        }

        public void SetString(string value, bool setAll = true) {
            foreach (StringSignal signal in m_OutgoingStringSignals) {
                signal.ChangeValue(value);
            }

            if (setAll)
            {
                // Each parse is tried on its own: "1" sets int 1 and float 1 but no bool, while
                // "True" sets only the bool. The float parse uses the current culture.
                if (bool.TryParse(value, out bool boolValue)) SetBool(boolValue, false);
                if (int.TryParse(value, out int intValue)) SetInt(intValue, false);
                if (float.TryParse(value, out float floatValue)) SetFloat(floatValue, false);
            }
        }

        /// <summary>
        /// There is no conversion for objects; only object signals are written.
        /// </summary>
        public void SetObject(ObjectIdentifierData obj) {
            foreach (ObjectSignal signal in m_OutgoingObjectSignals) {
                signal.ChangeValue(obj);
            }
        }

        private void SetupIncoming() {
            foreach (string guidString in m_IncomingSignalGuids) {
                AddIncomingSignalFromGuid(Guid.Parse(guidString));
            }
        }

        private void SetupOutgoing() {
            // Clearing first keeps a second Setup from listing a signal twice.
            m_OutgoingBooleanSignals.Clear();
            m_OutgoingIntSignals.Clear();
            m_OutgoingFloatSignals.Clear();
            m_OutgoingStringSignals.Clear();
            m_OutgoingObjectSignals.Clear();

            foreach (string guidString in m_OutgoingSignalGuids) {
                AddOutgoingSignalFromGuid(Guid.Parse(guidString));
            }
        }

        private void AddOutgoingSignalFromGuid(Guid id) {
            // A null result is skipped, as are signals whose type has no case below.
            SignalBase signal = SignalsManager.Instance.GetValueByGuid(id);
            if (signal != null) {
                switch (signal.SignalType) {
                    case SignalTypes.Boolean:
                        // The cast relies on each SignalType matching its class, as the signal
                        // subclasses' overrides provide.
                        m_OutgoingBooleanSignals.Add((BoolSignal)signal);
                        break;
                    case SignalTypes.Int:
                        m_OutgoingIntSignals.Add((IntSignal)signal);
                        break;
                    case SignalTypes.Float:
                        m_OutgoingFloatSignals.Add((FloatSignal)signal);
                        break;
                    case SignalTypes.String:
                        m_OutgoingStringSignals.Add((StringSignal)signal);
                        break;
                    case SignalTypes.Object:
                        m_OutgoingObjectSignals.Add((ObjectSignal)signal);
                        break;
                }
            }
        }

        private void AddIncomingSignalFromGuid(Guid id) {
            SignalBase signal = SignalsManager.Instance.GetValueByGuid(id);
            if (signal != null) {
                switch (signal.SignalType) {
                    case SignalTypes.Boolean:
                        BoolSignal boolSignal = ((BoolSignal)signal);
                        // Removing before adding keeps one subscription per signal, so repeated
                        // Setup calls don't make handlers fire twice.
                        boolSignal.OnValueChanged -= RaiseIncomingBoolActions;
                        boolSignal.OnValueChanged += RaiseIncomingBoolActions;
                        Debug.Log("added incoming signals to on value changed");
                        break;
                    case SignalTypes.Int:
                        IntSignal intSignal = ((IntSignal)signal);
                        intSignal.OnValueChanged -= RaiseIncomingIntActions;
                        intSignal.OnValueChanged += RaiseIncomingIntActions;
                        break;
                    case SignalTypes.Float:
                        FloatSignal floatSignal = ((FloatSignal)signal);
                        floatSignal.OnValueChanged -= RaiseIncomingFloatActions;
                        floatSignal.OnValueChanged += RaiseIncomingFloatActions;
                        break;
                    case SignalTypes.String:
                        StringSignal stringSignal = ((StringSignal)signal);
                        stringSignal.OnValueChanged -= RaiseIncomingStringActions;
                        stringSignal.OnValueChanged += RaiseIncomingStringActions;
                        break;
                    case SignalTypes.Object:
                        ObjectSignal objectSignal = ((ObjectSignal)signal);
                        objectSignal.OnValueChanged -= RaiseIncomingObjectActions;
                        objectSignal.OnValueChanged += RaiseIncomingObjectActions;
                        break;
                } 
            }
        }

        // The signals call the actions registered when they change, also those registered after Setup
        private void RaiseIncomingBoolActions(bool oldValue, bool newValue) => IncomingBoolActions?.Invoke(oldValue, newValue);
        private void RaiseIncomingIntActions(int oldValue, int newValue) => IncomingIntActions?.Invoke(oldValue, newValue);
        private void RaiseIncomingFloatActions(float oldValue, float newValue) => IncomingFloatActions?.Invoke(oldValue, newValue);
        private void RaiseIncomingStringActions(string oldValue, string newValue) => IncomingStringActions?.Invoke(oldValue, newValue);
        private void RaiseIncomingObjectActions(ObjectIdentifierData oldValue, ObjectIdentifierData newValue) => IncomingObjectActions?.Invoke(oldValue, newValue);

    }

}
