/*
 * Holds one prop placed in a chunk: its transform, model id and PropLayer. The map file stores the
 * id and layer before the floats.
 */
using UnityEngine;

namespace Galrevia.World.Data;

public class GamePropData
{
    public float PositionX { get; set; }
    public float PositionY { get; set; }
    public float PositionZ { get; set; }
    
    public float RotationX { get; set; }
    public float RotationY { get; set; }
    public float RotationZ { get; set; }

    public float ScaleX { get; set; }
    public float ScaleY { get; set; }
    public float ScaleZ { get; set; }
        
    public ushort ModelId { get; set; }
    public PropLayer Layer { get; set; }
}
