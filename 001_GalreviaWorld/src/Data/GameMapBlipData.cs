/*
 * Holds one map marker: an icon id and a world position.
 */
using UnityEngine;

namespace Galrevia.World.Data;

public class GameMapBlipData
{
    public long IconId { get; set; }

    public float PositionX { get; set; }
    public float PositionY { get; set; }
    public float PositionZ { get; set; }
}
