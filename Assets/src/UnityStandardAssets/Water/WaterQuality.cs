using UnityEngine;

namespace UnityStandardAssets.Water
{
    /// <summary>
    /// Water Quality
    /// </summary>
    public enum WaterQuality
    {
        /// <summary>
        /// Higher quality has a higher value, so levels can be compared numerically.
        /// </summary>
        High = 2,
        Medium = 1,
        Low = 0
    }
}
