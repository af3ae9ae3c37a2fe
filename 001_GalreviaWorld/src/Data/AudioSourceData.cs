/*
 * Holds one sound emitter in a terrain chunk: its clip id, position, distance range and looping
 * flag.
 */
namespace Galrevia.World.Data;

public class AudioSourceData
{
    public long AudioClipId { get; set; }
    
    public float PositionX { get; set; }
    public float PositionY { get; set; }
    public float PositionZ { get; set; }
    
    public float DistanceMin { get; set; }
    public float DistanceMax { get; set; }
    
    public bool IsLooping { get; set; }
}
