/*
 * Event payload pairing integer tile coordinates with a Texture2D.
 */
using UnityEngine;

namespace VelteTo.Events
{
    public class MapTileFinishedRenderingEvent : IGameEvent
    {
        public Vector2Int Coords { get; set; }
        public Texture2D Texture { get; set; }
    }
}
