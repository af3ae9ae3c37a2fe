/*
 * Event payload holding one Texture2D, which stays null until a sender sets it.
 */
using UnityEngine;

namespace VelteTo.Events
{
    public class AllMapTilesFinishedRenderingEvent : IGameEvent
    {
        public Texture2D FinalMapTexture { get; set; }
    }
}
