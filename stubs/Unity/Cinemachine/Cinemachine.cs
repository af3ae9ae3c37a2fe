// Stand-in for the Cinemachine classes the scripts use, with a plain camera rig: each LateUpdate a
// CinemachineBrain (on a camera) puts its camera where the live virtual camera is (the enabled,
// active one of highest Priority, the most recently enabled on a tie). A virtual camera stands at
// its Follow target's position plus its transposer's offset (the orbital transposer turns the
// offset about the world's Y axis by its X axis, driven by that axis' input), and looks at LookAt,
// else at Follow. The body components sit on the virtual camera's own object.
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    /// <summary>An input-driven value: Value moves by input x m_MaxSpeed per second, wrapping or clamped to its range.</summary>
    public struct AxisState
    {
        public float Value;
        public float m_MinValue, m_MaxValue;
        public bool m_Wrap;
        public float m_MaxSpeed;
        public string m_InputAxisName;
        public bool m_InvertInput;

        public bool Update(float deltaTime)
        {
            if (string.IsNullOrEmpty(m_InputAxisName)) return false;
            float v = Value + Input.GetAxis(m_InputAxisName) * (m_InvertInput ? -1f : 1f) * m_MaxSpeed * deltaTime;
            float range = m_MaxValue - m_MinValue;
            if (!m_Wrap || range <= 0f) v = Mathf.Clamp(v, m_MinValue, m_MaxValue);
            else { while (v > m_MaxValue) v -= range; while (v < m_MinValue) v += range; }
            bool changed = v != Value;
            Value = v;
            return changed;
        }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        static int s_Enables;
        internal int m_EnableOrder;

        public int m_Priority = 10;
        public Transform m_Follow, m_LookAt;

        public int Priority { get => m_Priority; set => m_Priority = value; }
        public Transform Follow { get => m_Follow; set => m_Follow = value; }
        public Transform LookAt { get => m_LookAt; set => m_LookAt = value; }

        protected virtual void OnEnable() => m_EnableOrder = ++s_Enables;

        /// <summary>Places this virtual camera: its body from Follow, its aim at LookAt or Follow.</summary>
        internal void UpdateCameraState(float deltaTime)
        {
            CinemachineTransposer body = GetComponent<CinemachineTransposer>();
            if (Follow != null && body != null && body.enabled) transform.position = body.Place(Follow, deltaTime);
            Transform target = LookAt != null ? LookAt : Follow;
            if (target != null && target.position != transform.position) transform.rotation = Quaternion.LookRotation(target.position - transform.position);
        }

        internal static CinemachineVirtualCameraBase Live()
            => FindObjectsOfType<CinemachineVirtualCameraBase>().OrderBy(v => v.Priority).ThenBy(v => v.m_EnableOrder).LastOrDefault();
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        /// <summary>The body component of type T; one is added if the camera has none, as the scene's rig would hold it.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            T c = GetComponent<T>();
            return c != null ? c : AddCinemachineComponent<T>();
        }

        /// <summary>Adds a body component, replacing the one the camera had.</summary>
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            foreach (CinemachineComponentBase old in GetComponents<CinemachineComponentBase>()) DestroyImmediate(old);
            return gameObject.AddComponent<T>();
        }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        public CinemachineVirtualCameraBase VirtualCamera => GetComponent<CinemachineVirtualCameraBase>();
    }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
        internal virtual Vector3 Place(Transform follow, float deltaTime) => follow.position + m_FollowOffset;
    }

    public class CinemachineOrbitalTransposer : CinemachineTransposer
    {
        public AxisState m_XAxis = new AxisState { m_MinValue = -180f, m_MaxValue = 180f, m_Wrap = true, m_MaxSpeed = 300f, m_InputAxisName = "Mouse X" };

        internal override Vector3 Place(Transform follow, float deltaTime)
        {
            m_XAxis.Update(deltaTime);
            return follow.position + Quaternion.Euler(0f, m_XAxis.Value, 0f) * m_FollowOffset;
        }
    }

    /// <summary>On a camera: puts the camera where the live virtual camera is, each LateUpdate.</summary>
    public class CinemachineBrain : MonoBehaviour
    {
        void LateUpdate()
        {
            CinemachineVirtualCameraBase live = CinemachineVirtualCameraBase.Live();
            if (live == null) return;
            live.UpdateCameraState(Time.deltaTime);
            transform.SetPositionAndRotation(live.transform.position, live.transform.rotation);
        }
    }
}
