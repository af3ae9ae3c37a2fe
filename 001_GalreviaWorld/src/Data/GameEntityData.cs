/*
 * Holds one placed entity: a resource name, a free-form data string, and position, rotation and
 * scale as separate floats.
 */
using UnityEngine;

namespace Galrevia.World.Data
{
    public class GameEntityData
    {
        public string ResourceName { get; set; }
        public string DataString { get; set; }
        
        public float PositionX { get; set; }
        public float PositionY { get; set; }
        public float PositionZ { get; set; }
        
        public float RotationX { get; set; }
        public float RotationY { get; set; }
        public float RotationZ { get; set; }
        
        public float ScaleX { get; set; }
        public float ScaleY { get; set; }
        public float ScaleZ { get; set; }
    }
}
