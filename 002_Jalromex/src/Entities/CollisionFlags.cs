/*
 * Sixteen single-bit collision categories marked as flags, so they combine with | and test with &;
 * Type1 | Type3 is 5, and None is 0.
 */
using System;

namespace Jalromex.Entities
{
    [Flags]
    public enum CollisionFlags : int
    {
        None = 0,
        Type1 = (1 << 0),
        Type2 = (1 << 1),
        Type3 = (1 << 2),
        Type4 = (1 << 3),
        Type5 = (1 << 4),
        Type6 = (1 << 5),
        Type7 = (1 << 6),
        Type8 = (1 << 7),
        Type9 = (1 << 8),
        Type10 = (1 << 9),
        Type11 = (1 << 10),
        Type12 = (1 << 11),
        Type13 = (1 << 12),
        Type14 = (1 << 13),
        Type15 = (1 << 14),
        Type16 = (1 << 15)
    }
}
