/*
 * Touch phases as bit flags; Move and Up combine the inside and outside variants, so test them
 * with masks.
 */
using System;
using Xamarin.Forms;

namespace quadaRa.Core.Effects
{
    [Flags]
    public enum TouchState
    {
        Down = 1,
        MoveInside = 2,
        MoveOutside = 4,
        Move = MoveInside | MoveOutside,
        UpInside = 8,
        UpOutside = 16,
        Up = UpInside | UpOutside
    }
}
