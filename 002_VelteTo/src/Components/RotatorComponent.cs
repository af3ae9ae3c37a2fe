/*
 * Spins its object each frame by _velocity degrees per second about local axes.
 */
using UnityEngine;

namespace VelteTo.Components
{
    public class RotatorComponent : MonoBehaviour
    {
        [SerializeField]
        private Vector3 _velocity;

        private void Update()
        {
            transform.Rotate(_velocity * Time.deltaTime, Space.Self);
        }
    }
}
