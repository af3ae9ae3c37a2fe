/*
 * Event payload pairing a long item id with a Texture2D.
 */
using UnityEngine;

namespace VelteTo.Events
{
    public class ItemIconFinishedRenderingEvent : IGameEvent
    {
        public long ItemId { get; set; }
        public Texture2D Texture { get; set; }
    }
}
