/*
 * Holds the scene's main camera for other code, captured once when the singleton initializes.
 */
using Cinemachine;
using System;
using VelteTo.Attributes;
using VelteTo.Events;
using VelteTo.Network;
using VelteTo.Network.Packets;
using VelteTo.UI;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Managers
{
    [UnitySingleton(UnitySingletonAttribute.Type.LoadedFromResources, true, "GameManager")]
    public class GameManager : UnitySingleton<GameManager>
    {
        // Public
        public Camera MainCamera { get; private set; }

        public override void Initialize()
        {
            // Camera.main gives the enabled camera tagged MainCamera, or null if none; it is read
            // only once here.
            MainCamera = Camera.main;
        }
    }
}
