/*
 * Float signal, tagged SignalTypes.Float so connectors can cast to it.
 */
using WorldBuilder.Core;

namespace WorldBuilder.Signals
{
	[System.Serializable]
	public class FloatSignal : GenericSignal<float>
	{
		public override SignalTypes SignalType => SignalTypes.Float;
	}
}
