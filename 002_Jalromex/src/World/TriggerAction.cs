/*
 * Pairs a trigger action type with a target ID, defaulting to None and 0.
 */
namespace Jalromex.World
{
    using System;
    using Jalromex.Core;
    using Jalromex.Maths;

    public class TriggerAction
    {
        public TriggerActionType Type = TriggerActionType.None;
        public int TargetID = 0;
    }
}
