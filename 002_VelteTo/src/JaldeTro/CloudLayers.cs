/*
 * Stores an editor-authored list of cloud layer settings as a ScriptableObject asset and exposes
 * it only through enumeration, bounds-checked indexing and a count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JaldeTro
{
    [CreateAssetMenu(fileName = "CloudLayers", menuName = "JaldeTro/Cloud Shadows/Cloud Layers", order = 1)]
    public class CloudLayers : ScriptableObject
    {
        public IEnumerable<CloudLayerData> Layers
        {
            get
            {
                // Yielding item by item hands out an iterator, not the list, so callers cannot add
                // or remove layers through this property.
                foreach(var data in m_LayerData)
                {
                    yield return data;
                }
            }
        }

        public CloudLayerData this[int index]
        {
            get
            {
                CloudLayerData data = null;

                // An out-of-range index, such as -1 or LayerCount, returns null instead of
                // throwing.
                if(index >= 0 && index < m_LayerData.Count)
                {
                    data = m_LayerData[index];
                }

                return data;
            }
        }

        public int LayerCount
        {
            get
            {
                return m_LayerData.Count;
            }
        }

        [SerializeField]
        private List<CloudLayerData> m_LayerData = new List<CloudLayerData>();
    }
}
