using System;
using Jalromex.Maths;
using RandomNumberGenerator=System.Random;

namespace Jalromex.Core
{
    /// <summary>
    /// Item must have a weight. Must be positive. Higher the value more chance of it getting selected.
    /// </summary>
    public interface IWeightedItem
    {
        /// <summary>
        /// Must be positive; a larger weight makes the item more likely to be picked.
        /// </summary>
        float GetWeight();
    }
}
