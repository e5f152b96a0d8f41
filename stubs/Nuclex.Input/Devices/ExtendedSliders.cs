// Stand-in for Nuclex.Input, written from the game's callers (see README).
using System;

namespace Nuclex.Input.Devices
{
    /// <summary>Slider flags; saved controls store these numbers.</summary>
    [Flags]
    public enum ExtendedSliders : uint
    {
        Slider1 = 1,
        Slider2 = 2,
        Velocity1 = 4,
        Velocity2 = 8,
        Acceleration1 = 16,
        Acceleration2 = 32,
        Force1 = 64,
        Force2 = 128
    }
}
