/*
 * Keeps a queue of flat (x, z) waypoints. A move replaces the whole queue and a halt empties it.
 * Each frame, Update steps toward the head waypoint by speed times frame time, sets the height
 * from the terrain, and dequeues the waypoint once it is reached exactly. RestoreState sets the
 * speed first, then either loads the state's waypoints or halts.
 */
using System.Collections.Generic;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Network;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Components
{
    /// <summary>
    /// Walks an entity along the destinations of the server's moves, at the speed of its
    /// MovementState, on the terrain's height and turned the way it walks. When the local player
    /// arrives, EndPlayerMovementEvent tells the walk marker.
    /// </summary>
    public class CharacterMovementComponent : MonoBehaviour
    {
        /// <summary>
        /// Waypoints are stored as Vector2 values whose y component holds the world z coordinate.
        /// </summary>
        private readonly Queue<Vector2> _destinations = new Queue<Vector2>();
        private NetworkEntityComponent _netEnt;
        private float _moveSpeedPerSecond;

        public bool IsMoving => _destinations.Count > 0;

        public void Init(NetworkEntityComponent netEnt)
        {
            _netEnt = netEnt;
        }

        public void RestoreState(MovementState state)
        {
            _moveSpeedPerSecond = state.MoveSpeedPerSecond;
            if (state.IsMoving)
            {
                HandleMove(state.Destinations);
            }
            else
            {
                Halt();
            }
        }

        public void HandleMove(List<(float x, float z)> destinations)
        {
            // A new move drops any waypoints left from the previous one rather than appending to
            // them.
            _destinations.Clear();
            foreach ((float x, float z) in destinations)
            {
                _destinations.Enqueue(new Vector2(x, z));
            }
        }

        public void Halt()
        {
            _destinations.Clear();
        }

        private void Update()
        {
            if (_destinations.Count == 0)
            {
                return;
            }

            Vector3 position = transform.position;
            var flat = new Vector2(position.x, position.z);
            Vector2 target = _destinations.Peek();
            Vector2 direction = target - flat;
            // Turning is skipped when the entity is almost at the target, because a near-zero
            // direction gives no usable facing.
            if (direction.sqrMagnitude > 0.0001f)
            {
                transform.rotation = Quaternion.LookRotation(new Vector3(direction.x, 0f, direction.y));
            }

            Vector2 next = Vector2.MoveTowards(flat, target, _moveSpeedPerSecond * Time.deltaTime);
            // The y of 0 is a placeholder until the next line replaces it with the terrain height,
            // so the entity follows the ground.
            var newPosition = new Vector3(next.x, 0f, next.y);
            newPosition.y = UnitySingleton<WorldManager>.Instance.Terrain.GetHeightAtPosition(newPosition);
            transform.position = newPosition;

            // MoveTowards returns the target exactly once it is within reach, for example 0.3 away
            // with a step of 0.5, so equality marks arrival.
            if (next != target)
            {
                return;
            }

            _destinations.Dequeue();
            // Only the final waypoint of the local player's path raises the event; other entities
            // and earlier waypoints raise nothing.
            if (_destinations.Count == 0 && _netEnt != null && _netEnt.Player != null && _netEnt.Player.IsLocalPlayer)
            {
                UnitySingleton<EventManager>.Instance.TriggerEvent(new EndPlayerMovementEvent { Destination = target });
            }
        }
    }
}
