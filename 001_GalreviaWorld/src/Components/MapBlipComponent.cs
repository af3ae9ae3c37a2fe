/*
 * Shows a map icon on a quad that turns toward the main camera every frame, and registers itself
 * with a TerrainChunk. Initialize stores the icon id, textures the quad and calls
 * Chunk.WriteMapBlip. OnDestroy calls RemoveMapBlip. GetFullData takes a snapshot of the id and
 * the current world position for saving.
 */
using Galrevia.Utility;
using Galrevia.World.Data;
using UnityEngine;

namespace Galrevia.World.Components {
    public class MapBlipComponent : MonoBehaviour {
        [SerializeField] private GameObject previewQuad;

        private Camera _camera;
        private long _iconId;

        public TerrainChunk Chunk { get; private set; }

        private void Update() {
            if (_camera != null && previewQuad != null) {
                // LookRotation of the camera-to-quad direction turns the quad's forward axis away
                // from the camera, so its face points at the camera each frame.
                previewQuad.transform.rotation =
                    Quaternion.LookRotation(previewQuad.transform.position - _camera.transform.position);
            }
        }

        /// <summary>
        ///     Virtual, because we can override the initialize in an inherited class
        ///     to check for specific types of MapBlips from that stuff
        /// </summary>
        /// <param name="iconId"></param>
        /// <param name="icon"></param>
        /// <param name="chunk"></param>
        public virtual void Initialize(long iconId, Texture2D icon, TerrainChunk chunk) {
            _iconId = iconId;
            if (previewQuad != null) {
                // The camera and layer are set up only when a quad exists; without one, Update
                // does nothing.
                _camera = Camera.main;
                // Reading .material gives this renderer its own material instance, so setting the
                // icon here doesn't retexture other blips that share the material.
                previewQuad.GetComponent<MeshRenderer>().material.mainTexture = icon;
                var layer = LayerMask.NameToLayer("MapBlip");
                gameObject.SetLayerRecursively(layer);
            }

            Chunk = chunk;
            // chunk must not be null here; OnDestroy undoes this registration.
            Chunk.WriteMapBlip(this);
        }

        public GameMapBlipData GetFullData()
        {
            return new GameMapBlipData
            {
                IconId = _iconId,
                PositionX = transform.position.x,
                PositionY = transform.position.y,
                PositionZ = transform.position.z
            };
        }

        private void OnDestroy() {
            if (Chunk != null) {
                Chunk.RemoveMapBlip(this);
            }
        }
    }
}
