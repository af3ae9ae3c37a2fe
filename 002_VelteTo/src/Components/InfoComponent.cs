/*
 * Core per-entity component. RestoreState takes the name and model id from network state and
 * spawns the model as a child, which EquipmentComponent uses as its mesh root. It places a
 * nameplate and a quest marker above the model, disables the model's colliders once Health reports
 * death, and can briefly tint all non-effect materials towards a colour.
 */
using VelteTo.Utility;
using VelteTo.Managers;
using System;
using TMPro;
using VelteTo.Network;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace VelteTo.Components
{
    // Lives on all entities
    public class InfoComponent : MonoBehaviour
    {
        // Public Serializable API Object
        public ushort ModelId { get; private set; }
        public string Name { get; private set; }
        public CharacterMovementComponent Movement { get; private set; }
        /// <summary>
        /// Looked up with GetComponent on every access, so it is null when the entity has no
        /// HealthComponent.
        /// </summary>
        public HealthComponent Health => GetComponent<HealthComponent>();
        public GameObject RootModelObject { get; private set; }

        private TextMeshPro _nameText;
        private QuestMarkerComponent _questMarker;
        private bool _isMaterialFlashInProgress;
        private bool _isDead;

        private void Start()
        {
            Movement = GetComponent<CharacterMovementComponent>();
        }

        private void Update()
        {
            if (Health == null)
            {
                return;
            }

            // _isDead is set before the model check, so colliders are disabled at most once, and
            // not at all if the model is missing when death is first seen.
            if (Health.IsDead && !_isDead)
            {
                _isDead = true;
                if (RootModelObject == null)
                {
                    return;
                }

                var colliders = RootModelObject.GetComponentsInChildren<Collider>();
                foreach(var col in colliders)
                {
                    col.enabled = false;
                }
            }
        }

        public void RestoreState(InfoState state)
        {
            // The name is appended to the existing GameObject name, so a repeated restore appends
            // it again.
            Name = state.Name;
            ModelId = state.ModelId;

            // Set name
            gameObject.name = gameObject.name + Name;

            // Instantiate Model
            var model = UnitySingleton<ResourceManager>.Instance.Resources.GetModel(ModelId);
            // An unknown model id leaves RootModelObject null; nameplate height then falls back to
            // 2 and no colliders are disabled on death.
            if(model != null)
            {
                RootModelObject = Instantiate(model, transform);
            }
        }

        /// <summary>
        /// Returns the first collider's world-space bounds height when it is taller than 2, else 2;
        /// e.g. a 3.2-unit collider gives 3.2, so the nameplate sits at 4.45.
        /// </summary>
        public float GetNameplateHeight()
        {
            float modelHeight = 2.0f;

            if (RootModelObject != null)
            {
                var colliders = RootModelObject.GetComponentsInChildren<Collider>();
                if (colliders.Length > 0 && colliders[0] != null)
                {
                    float height = colliders[0].bounds.size.y;
                    if (height > modelHeight)
                    {
                        modelHeight = height;
                    }
                }
            }

            return modelHeight;
        }

        public void CreateNameplate(Color color, float size)
        {
            // The label is created once; later calls only update text, colour and size and keep
            // the original height.
            if (_nameText == null)
            {
                float modelHeight = GetNameplateHeight();

                var prefab = UnitySingleton<ResourceManager>.Instance.EntityNameTextPrefab;

                var prefabObj = Instantiate(prefab, transform);
                prefabObj.transform.localPosition = new Vector3(0, modelHeight + 1.25f, 0);

                _nameText = prefabObj.GetComponent<TextMeshPro>();
            }

            _nameText.text = Name;
            _nameText.color = color;
            _nameText.fontSize = size;
        }

        /// <summary>
        /// Replaces any existing marker with a fresh instance at the nameplate height and returns
        /// its QuestMarkerComponent.
        /// </summary>
        public QuestMarkerComponent CreateQuestMarker()
        {
            // For now, destroy the existing quest marker and create a new one each time we want this
            if (_questMarker != null)
            {
                Destroy(_questMarker.gameObject);
                _questMarker = null;
            }

            float modelHeight = GetNameplateHeight();
            var prefab = UnitySingleton<ResourceManager>.Instance.EntityQuestMarkerPrefab;
            var prefabObj = Instantiate(prefab, transform);
            prefabObj.transform.localPosition = new Vector3(0, modelHeight + 1.25f, 0);

            _questMarker = prefabObj.GetComponent<QuestMarkerComponent>();

            return _questMarker;
        }

        public void FlashMaterialColor(Color targetColor)
        {
            // Flashes requested while one is running are ignored.
            if (_isMaterialFlashInProgress)
            {
                return;
            }

            float duration = 0.4f;

            _isMaterialFlashInProgress = true;
            // An empty DOTween sequence acts as a timer, clearing the guard 0.45 s later, just
            // after the 0.4 s colour tweens end.
            DOTween.Sequence().SetDelay(duration + 0.05f).OnComplete(() =>
            {
                _isMaterialFlashInProgress = false;
            });

            var renderers = this.gameObject.GetComponentsInChildren<Renderer>();

            foreach (var renderer in renderers)
            {
                if (renderer.gameObject.tag == "Effect")
                {
                    continue;
                }

                var materials = renderer.materials;
                foreach (var material in materials)
                {
                    var originalColor = material.color;

                    Gradient gradient = new Gradient();
                    // The colour reaches the target at 30% of the tween (0.12 s) and returns to
                    // the material's current colour by the end.
                    gradient.SetKeys(new GradientColorKey[] {
                        new GradientColorKey(originalColor, 0.0f),
                        new GradientColorKey(targetColor, 0.3f),
                        new GradientColorKey(originalColor, 1.0f)},

                        new GradientAlphaKey[] {
                        new GradientAlphaKey(1f, 0.0f)}
                    );

                    material.DOGradientColor(gradient, duration);
                }
            }
        }
    }
}
