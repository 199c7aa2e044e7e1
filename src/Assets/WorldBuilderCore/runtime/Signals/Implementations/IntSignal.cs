/*
 * Int signal, tagged SignalTypes.Int so connectors can cast to it.
 */
using WorldBuilder.Core;

namespace WorldBuilder.Signals
{
    [System.Serializable]
    public class IntSignal : GenericSignal<int>
    {
        public override SignalTypes SignalType => SignalTypes.Int;
    }
}
