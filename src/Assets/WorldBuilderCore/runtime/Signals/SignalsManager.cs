/*
 * A process-wide registry of signals keyed by their Id: adding a signal whose Id is already
 * present replaces the old one, and GetValueByGuid returns null for an unknown Guid rather than
 * throwing.
 */
using System;
using System.Collections.Generic;

namespace WorldBuilder.Signals
{
    public class SignalsManager
    {
        private static SignalsManager s_Instance = new SignalsManager();

        private Dictionary<Guid, SignalBase> m_Signals = new Dictionary<Guid, SignalBase>();

        public static SignalsManager Instance { get { return s_Instance; } }

        public SignalBase GetValueByGuid(Guid id)
        {
            return m_Signals.TryGetValue(id, out SignalBase signal) ? signal : null;
        }

        public void Add(SignalBase signal)
        {
            m_Signals[signal.Id] = signal;
        }
    }
}
