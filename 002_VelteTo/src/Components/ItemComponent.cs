/*
 * Represents a dropped item on the ground. RestoreState copies quantity and dropper, and when the
 * dropper is a known entity it moves the item to that entity and starts an arc animation. Update
 * registers a minimap blip on the first frame, then moves the item along the arc until it lands at
 * its spawn position.
 */
using DG.Tweening;
using Galrevia.World;
using VelteTo.Managers;
using System;
using TMPro;
using VelteTo.Network;
using UnityEngine;
using UnityEngine.UI;
using VelteTo.UI;

namespace VelteTo.Components
{
    public class ItemComponent : MonoBehaviour
    {
        // API
        public string Name { get; private set; }
        public string PluralName { get; private set; }
        public ushort ModelId { get; private set; }
        public uint Quantity { get; private set; }

        public ulong DroppingEntNetId { get; private set; }

        private Vector3 _startDropAnimPosition;
        private Vector3 _endDropAnimPosition;
        private bool _isPlayingDropAnim;
        private float _dropAnimIncrementor;
        private float _dropAnimArcHeight;
        private float _dropAnimSpeed;
        private bool _didInit;

        private const float _baseDropAnimArcHeight = 4.0f;
        private const float _baseDropAnimSpeed = 1.5f;

        public void RestoreState(ItemState state)
        {
            Quantity = state.Quantity;
            DroppingEntNetId = state.DroppingEntNetId;

            gameObject.name = gameObject.name + " (Item)";

            // A dropper id of 0 means no drop animation; the item stays where it spawned.
            if (DroppingEntNetId > 0)
            {
                // If we have a dropping entity, register animation
                if (!Utility.UnitySingleton<WorldManager>.Instance.Ents.TryGetValue(DroppingEntNetId, out NetworkEntityComponent droppingEntity))
                {
                    // An unknown dropper skips the animation and leaves the item at its spawn
                    // position.
                    Debug.LogError($"[ItemComponent] Failed to get dropping entity with net id {DroppingEntNetId}");
                    return;
                }

                _isPlayingDropAnim = true;

                // Each drop varies: arc height from 3 to 5 and speed from 1.25 to 1.75 progress
                // per second.
                _dropAnimArcHeight = _baseDropAnimArcHeight + UnityEngine.Random.Range(-1.0f ,1.0f);
                _dropAnimSpeed = _baseDropAnimSpeed + UnityEngine.Random.Range(-0.25f, 0.25f);

                // Orient item
                var localRot = transform.localEulerAngles;
                localRot.y = UnityEngine.Random.Range(0f, 360f);
                transform.localEulerAngles = localRot;

                _startDropAnimPosition = droppingEntity.transform.position;
                // The spawned position is kept as the landing point before the item is moved to
                // the dropper.
                _endDropAnimPosition = transform.position;
                transform.position = _startDropAnimPosition;
            }
        }

        public void Update()
        {
            if(!_didInit)
            {
                // Register minimap blip - needed to manually do this here since we don't have an NetworkEntityComponent
                _didInit = true;
                Utility.UnitySingleton<UIManager>.Instance.MinimapUI.RegisterBlip(this.transform, Color.red);
            }
            if(!_isPlayingDropAnim)
            {
                return;
            }

            // Progress grows by speed per second, e.g. speed 1.5 lands in about 0.67 s.
            _dropAnimIncrementor += _dropAnimSpeed * Time.deltaTime;

            var currPos = Vector3.Lerp(_startDropAnimPosition, _endDropAnimPosition, _dropAnimIncrementor);
            // Vector3.Lerp clamps progress to 0..1, and the sine adds a hump that peaks at the arc
            // height halfway and falls back to zero at the end.
            currPos.y += _dropAnimArcHeight * Mathf.Sin(Mathf.Clamp01(_dropAnimIncrementor) * Mathf.PI);

            transform.position = currPos;

            var distLeft = Vector3.Distance(transform.position, _endDropAnimPosition);
            // Once within 0.05 of the landing point, the item snaps there and the animation stops.
            if (distLeft <= 0.05f)
            {
                _isPlayingDropAnim = false;
                transform.position = _endDropAnimPosition;
            }
        }
    }
}
