/*
 * Stores a start time so that reading the struct as a float gives the seconds elapsed since then.
 */
using UnityEngine;

namespace VelteTo.Utility {
    // for checking how much time has passed since an event
    public struct TimeSince {
        public float time;

        public static implicit operator float(TimeSince ts) {
            return Time.time - ts.time;
        }

        public static implicit operator TimeSince(float ts) {
            TimeSince result;
            // Assigning 0 at Time.time 5 stores 5, which reads as 2 at Time.time 7; assigning 3 at
            // Time.time 5 would instead read as 5.
            result.time = Time.time - ts;
            return result;
        }
    }
}
