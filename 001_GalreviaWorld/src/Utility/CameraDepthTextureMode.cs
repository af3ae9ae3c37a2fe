/*
 * Copies the serialized depth texture mode onto the Camera on this GameObject, both on Inspector
 * edits (OnValidate) and at Awake; a Camera component must be present.
 */
using UnityEngine;

namespace Galrevia.World.Utility {
    public class CameraDepthTextureMode : MonoBehaviour {
        [SerializeField] private DepthTextureMode depthTextureMode;

        private void OnValidate()
        {
            SetCameraDepthTextureMode();
        }

        private void Awake()
        {
            SetCameraDepthTextureMode();
        }

        private void SetCameraDepthTextureMode()
        {
            GetComponent<Camera>().depthTextureMode = depthTextureMode;
        }
    }
}
