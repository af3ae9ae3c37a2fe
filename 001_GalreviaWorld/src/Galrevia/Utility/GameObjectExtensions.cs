/*
 * Sets a layer on an object and, by recursing over child transforms, on every descendant at any
 * depth.
 */
using UnityEngine;

namespace Galrevia.Utility
{
    public static class GameObjectExtensions
    {
        public static void SetLayerRecursively(this GameObject obj, int layer)
        {
            obj.layer = layer;
            foreach (Transform child in obj.transform)
            {
                child.gameObject.SetLayerRecursively(layer);
            }
        }
    }
}
