/*
 * Bit flags, one bit per signal value type, so types combine; for example, Int | Float is 0b00110.
 */
using System;

namespace WorldBuilder.Signals
{
    [Serializable][Flags]
    public enum SignalTypes {
        
        Unknown = 0b00000,
        Boolean = 0b00001,
        Int = 0b00010,
        Float = 0b00100,
        String = 0b01000,
        Object = 0b10000
    }
}
