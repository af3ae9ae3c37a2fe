/*
 * Event payload holding one integer chunk coordinate pair.
 */
using UnityEngine;

namespace VelteTo.Events
{
    public class LocalPlayerChunkChangedEvent : IGameEvent
    {
        public Vector2Int ChunkCoords { get; set; }
    }
}
