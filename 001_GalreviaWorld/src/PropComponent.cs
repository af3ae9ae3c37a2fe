/*
 * Attaches an instantiated model to a prop object, records its GamePropData and prop layer, and
 * registers the prop with its TerrainChunk; OnDestroy unregisters it. GetFullData turns the
 * current transform plus the stored layer and model id back into a GamePropData record for saving.
 */
using Galrevia.Utility;
using Galrevia.World.Data;
using UnityEngine;

namespace Galrevia.World
{
    public class PropComponent : MonoBehaviour
    {
        private MeshRenderer _meshRenderer;
        public MeshRenderer MeshRenderer => _meshRenderer;

        public GamePropData PropData { get; private set; }
        public TerrainChunk Chunk { get; private set; }

        public PropLayer PropLayer { get; set; }

        public void Initialize(GamePropData prop, GameObject model, TerrainChunk chunk)
        {
            PropData = prop;
            PropLayer = prop.Layer;
            // The model is instantiated before the layer is set so the recursive layer call also
            // reaches the new model child.
            SetModel(model);

            name = "Prop (" + model.name + ")";
            int terrainLayer = LayerMask.NameToLayer(TerrainComponent.PropLayerName);
            gameObject.SetLayerRecursively(terrainLayer);
            Chunk = chunk;

            // Chunk
            Chunk.WriteProp(this);
        }

        public void SetModel(GameObject model)
        {
            GameObject obj = Instantiate(model, transform);
            // The renderer is read from the instantiated model's root only; a model whose renderer
            // sits on a child leaves it null.
            _meshRenderer = obj.GetComponent<MeshRenderer>();
        }

        public GamePropData GetFullData()
        {
            // Layer is taken from PropData, not the settable PropLayer property, so changing
            // PropLayer after Initialize does not change what is saved.
            GamePropData result = new GamePropData
            {
                Layer = PropData.Layer,
                ModelId = PropData.ModelId,
                PositionX = transform.position.x,
                PositionY = transform.position.y,
                PositionZ = transform.position.z,
                RotationX = transform.localEulerAngles.x,
                RotationY = transform.localEulerAngles.y,
                RotationZ = transform.localEulerAngles.z,
                ScaleX = transform.localScale.x,
                ScaleY = transform.localScale.y,
                ScaleZ = transform.localScale.z
            };
            return result;
        }

        private void OnDestroy()
        {
            if (Chunk != null)
            {
                Chunk.RemoveProp(this);
            }
        }
    }
}
