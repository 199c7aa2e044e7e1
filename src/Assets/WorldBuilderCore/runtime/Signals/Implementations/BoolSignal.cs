/*
 * Boolean signal, tagged SignalTypes.Boolean so connectors can cast to it.
 */
using WorldBuilder.Core;

namespace WorldBuilder.Signals
{
	[System.Serializable]
	public class BoolSignal : GenericSignal<bool>
	{
		public override SignalTypes SignalType => SignalTypes.Boolean;
	}
}
