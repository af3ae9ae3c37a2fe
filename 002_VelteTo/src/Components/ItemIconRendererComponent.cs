/*
 * Renders one square icon per cached item. It places that item's model in front of a dedicated
 * camera, copies the camera's output into a texture and announces the texture through the event
 * manager. StartItemIconRender fetches the resource and event managers that the coroutine relies
 * on, then starts it. Items are handled one at a time, each taking at least one frame plus 0.025
 * seconds. When all are done, the camera is pointed back at its serialized texture and a final
 * event is raised.
 */
using System.Collections;
using System.Collections.Generic;
using Galrevia.Utility;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Resources;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Components
{
    public class ItemIconRendererComponent : MonoBehaviour
    {
        private IEnumerator RenderItemIcons(ItemCache itemCache)
        {
            Debug.Log($"Rendering {itemCache.Items.Count} item icons...");

            // The serialized texture is set aside and a fresh 256×256 one with a 24-bit depth
            // buffer is used for the run. At the end the camera gets the serialized one back and
            // the fresh one is destroyed.
            _originalTargetTexture = _renderTexture;
            _renderTexture =
                new RenderTexture(ItemIconImageWidth, ItemIconImageWidth, 24);
            _renderCamera.targetTexture = _renderTexture;

            foreach (var itemEntry in itemCache.Items)
            {
                var itemId = itemEntry.Key;
                var item = itemEntry.Value;

                // Destroy previous model
                if (_currentItemModel != null)
                {
                    Destroy(_currentItemModel);
                }

                // Model to use when rendering the icon
                var renderedModelId = item.ModelId;
                // Use DroppedModelId if the item has one. Most of the time it doesn't though
                if (item.DroppedModelId != 0)
                {
                    renderedModelId = item.DroppedModelId;
                }

                var model = _resourceManager.Resources.GetModel(renderedModelId);
                // A missing model falls back to model 0. If model 0 is missing too, the item is
                // skipped, so no ItemIconFinishedRenderingEvent is raised for it, while the
                // previous item's model has already been destroyed.
                if (model == null)
                {
                    Debug.LogWarning(
                        $"Model {renderedModelId} did not exist for item {itemId} ({item.Name}). Using model 0 as fallback");
                    model = _resourceManager.Resources.GetModel(0);
                    if (model == null)
                    {
                        Debug.LogWarning(
                            $"Model 0 did not exist! Item icon will be missing.");
                        continue;
                    }
                }

                _currentItemModel = Instantiate(model, _modelLocation);
                _currentItemModel.SetLayerRecursively(
                    LayerMask.NameToLayer("ItemIconRender"));

                yield return new WaitForEndOfFrame();

                // ReadPixels copies from whichever RenderTexture is active, so the camera's target
                // is made active, rendered into, and read back as the full square from the origin.
                // Apply uploads the pixels, and active is cleared afterwards.
                RenderTexture.active = _renderTexture;
                // Create and apply image
                var iconTexture =
                    new Texture2D(ItemIconImageWidth, ItemIconImageWidth,
                        TextureFormat.RGBA32, false);
                _renderCamera.Render();
                iconTexture.filterMode = FilterMode.Point;
                iconTexture.ReadPixels(
                    new Rect(0, 0, _renderTexture.width, _renderTexture.width), 0,
                    0);
                iconTexture.Apply();
                RenderTexture.active = null;

                _eventManager.TriggerEvent(new ItemIconFinishedRenderingEvent
                {
                    ItemId = itemId, Texture = iconTexture
                });

                // With this pause, 200 items take at least 5 seconds plus one frame each.
                yield return new WaitForSeconds(0.025f);
            }

            // Removes the last item's model once the loop ends.
            if (_currentItemModel != null)
            {
                Destroy(_currentItemModel);
            }

            _renderCamera.targetTexture = _originalTargetTexture;
            Destroy(_renderTexture);

            // Raised after cleanup, so listeners run with the camera already back on its
            // serialized target.
            UnitySingleton<EventManager>.Instance.TriggerEvent(
                new AllItemIconsFinishedRenderingEvent());
        }

        public void StartItemIconRender(ItemCache itemCache)
        {
            _resourceManager = UnitySingleton<ResourceManager>.Instance;
            _eventManager = UnitySingleton<EventManager>.Instance;
            StartCoroutine(RenderItemIcons(itemCache));
        }

        [SerializeField] private Camera _renderCamera;

        [SerializeField] private RenderTexture _renderTexture;

        [SerializeField] private Transform _modelLocation;

        /// <summary>
        /// Public and static, so every instance shares this size; a change only affects textures
        /// created after it.
        /// </summary>
        public static int ItemIconImageWidth = 256;
        private ResourceManager _resourceManager;
        private EventManager _eventManager;

        private GameObject _currentItemModel;

        private RenderTexture _originalTargetTexture;
    }
}
