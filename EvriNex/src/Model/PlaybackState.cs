/*
 * Declares a byte-backed, flags-marked enumeration of playback states.
 */
using System;

namespace EvriNex.Model
{
    [Flags]
    internal enum PlaybackState : byte
    {
        None = 0,
        Play = 1,
        Pause = 2,
        Stop = 3
    }
}
