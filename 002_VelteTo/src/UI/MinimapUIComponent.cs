/*
 * The minimap: the map tile of the chunk the local player is in, and a blip for each registered
 * transform (players, NPCs, items on the ground and the map's own blips), placed by its offset
 * from the player. A blip goes when its transform is destroyed and hides while it is inactive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VelteTo.Managers;
using VelteTo.Utility;

namespace VelteTo.UI
{
    public class MinimapUIComponent : MonoBehaviour
    {
        [SerializeField] private RawImage _mapTileImage;
        [SerializeField] private RectTransform _blipContainer;
        [SerializeField] private float _pixelsPerWorldUnit = 2f;
        [SerializeField] private Vector2 _defaultBlipSize = new Vector2(8f, 8f);

        private readonly List<(Transform target, RectTransform blip)> _blips = new List<(Transform, RectTransform)>();
        private Vector2Int? _shownChunk;

        public void RegisterBlip(Transform target, Color color)
        {
            RegisterBlip(target, color, _defaultBlipSize, null, false);
        }

        /// <param name="isStatic">The blip marks a fixed place of the map rather than an entity; it is drawn beneath the others.</param>
        public void RegisterBlip(Transform target, Color color, Vector2 size, Texture2D icon, bool isStatic)
        {
            var blipObject = new GameObject($"Blip ({target.name})", typeof(RectTransform), typeof(RawImage));
            var blip = blipObject.GetComponent<RectTransform>();
            blip.SetParent(_blipContainer, false);
            blip.sizeDelta = size;
            var image = blipObject.GetComponent<RawImage>();
            image.color = color;
            image.texture = icon;
            if (isStatic)
            {
                blip.SetAsFirstSibling();
            }

            _blips.Add((target, blip));
        }

        private void Update()
        {
            PlayerCharacter localPlayer = UnitySingleton<WorldManager>.Instance.LocalPlayer;
            if (localPlayer == null || localPlayer.WorldCharacter == null)
            {
                return;
            }

            Vector3 centre = localPlayer.WorldCharacter.transform.position;
            Vector2Int chunk = UnitySingleton<WorldManager>.Instance.Terrain.WorldPositionToChunkCoords(centre);
            if (_shownChunk != chunk)
            {
                _shownChunk = chunk;
                _mapTileImage.texture = UnitySingleton<ResourceManager>.Instance.GetMapTileTexture(chunk);
            }

            for (int i = _blips.Count - 1; i >= 0; i--)
            {
                (Transform target, RectTransform blip) = _blips[i];
                if (target == null)
                {
                    Destroy(blip.gameObject);
                    _blips.RemoveAt(i);
                    continue;
                }

                blip.gameObject.SetActive(target.gameObject.activeInHierarchy);
                Vector3 offset = target.position - centre;
                blip.anchoredPosition = new Vector2(offset.x, offset.z) * _pixelsPerWorldUnit;
            }
        }
    }
}
