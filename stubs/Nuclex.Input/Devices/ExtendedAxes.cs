// Stand-in for Nuclex.Input, written from the game's callers (see README).
using System;

namespace Nuclex.Input.Devices
{
    /// <summary>Axis flags; saved controls store these numbers.</summary>
    [Flags]
    public enum ExtendedAxes : uint
    {
        X = 1 << 0,
        Y = 1 << 1,
        Z = 1 << 2,
        VelocityX = 1 << 3,
        VelocityY = 1 << 4,
        VelocityZ = 1 << 5,
        AccelerationX = 1 << 6,
        AccelerationY = 1 << 7,
        AccelerationZ = 1 << 8,
        ForceX = 1 << 9,
        ForceY = 1 << 10,
        ForceZ = 1 << 11,
        RotationX = 1 << 12,
        RotationY = 1 << 13,
        RotationZ = 1 << 14,
        AngularVelocityX = 1 << 15,
        AngularVelocityY = 1 << 16,
        AngularVelocityZ = 1 << 17,
        AngularAccelerationX = 1 << 18,
        AngularAccelerationY = 1 << 19,
        AngularAccelerationZ = 1 << 20,
        TorqueX = 1 << 21,
        TorqueY = 1 << 22,
        TorqueZ = 1 << 23
    }
}
