using UnityEngine;

namespace Galrevia.World.Utility {
    internal static class ByteExtensions {
        // For readability
        // This just adds then clamps to 0 and 255
        public static byte AddInt(this byte lh, int rh) {
            return (byte)Mathf.Clamp(lh + rh, 0, 255);
        }
    }
}
