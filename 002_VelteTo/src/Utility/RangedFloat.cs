/*
 * Serializable float range that Unity can edit as a field, returning a random value between its
 * two ends.
 */
using System;
using UnityEngine;

namespace VelteTo.Utility {
    /// <summary>
    /// Represents a range.
    /// </summary>
    [Serializable]
    public class RangedFloat {
        /// <summary>
        /// Gets a random value between rangeStart and rangeEnd.
        /// </summary>
        /// <returns>Returns a random float from the range</returns>
        public float GetRandomValue() {
            // Both ends default to 1.0, so a range left unchanged always yields 1.0.
            return UnityEngine.Random.Range(rangeStart, rangeEnd);
        }

        public float rangeStart = 1.0f;
        public float rangeEnd = 1.0f;
    };
}
