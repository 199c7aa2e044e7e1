/*
 * String signal, tagged SignalTypes.String so connectors can cast to it.
 */
using WorldBuilder.Core;

namespace WorldBuilder.Signals
{
    [System.Serializable]
    public class StringSignal : GenericSignal<string>
    {
        public override SignalTypes SignalType => SignalTypes.String;
    }
}
