// Stand-in for UnityEngine.Canvas and CanvasGroup: nothing is drawn; a CanvasGroup keeps its alpha,
// and its interactable and blocksRaycasts flags apply to the widgets and pointer events below it.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        /// <summary>False if an enabled CanvasGroup on the object or a parent has the flag off.</summary>
        internal static bool Allows(GameObject go, bool raycasts)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.gameObject.GetComponents<CanvasGroup>())
                    if (g.enabled && !(raycasts ? g.blocksRaycasts : g.interactable)) return false;
            return true;
        }
    }
}
