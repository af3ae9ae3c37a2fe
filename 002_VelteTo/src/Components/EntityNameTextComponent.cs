/*
 * Fades and turns a floating TextMeshPro name label every frame relative to the main camera, which
 * is captured once in Awake.
 */
using Cinemachine;
using DG.Tweening;
using TMPro;
using UnityEngine;
using VelteTo.Managers;
using VelteTo.Network;
using VelteTo.Utility;

namespace VelteTo.Components
{
    public class EntityNameTextComponent : MonoBehaviour
    {
        private Camera _camera;
        private TextMeshPro _text;
        private Color _color;

        private void Awake()
        {
            _camera = Camera.main;
            _text = GetComponent<TextMeshPro>();
        }

        private void Update()
        {
            var camPos = new Vector2(_camera.transform.position.x, _camera.transform.position.z);
            var thisPos = new Vector2(transform.position.x, transform.position.z);
            // Distance is measured on the horizontal XZ plane only, so camera height does not
            // affect fading; e.g. 60 units away gives alpha 0.75, and beyond 90 the label is
            // invisible.
            float dist = Vector2.Distance(camPos, thisPos);

            _color = _text.color;
            if (dist > 90)
            {
                _color.a = 0;
            }
            else if (dist > 45)
            {
                _color.a = 0.75f;
            }
            else
            {
                _color.a = 1;
            }

            _text.color = _color;

            // The forward axis points from the camera through the label, so it stays turned to the
            // viewer as the camera moves.
            transform.rotation = Quaternion.LookRotation(transform.position - _camera.transform.position);
        }
    }
}
