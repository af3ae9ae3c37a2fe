/*
 * Holds an entity's resource name, data string and chunk coordinates, and turns the entity's
 * current transform back into a GameEntityData record for saving. It reports its own destruction
 * to the owning EntitiesComponent so that list stays in step with the scene.
 */
using Galrevia.World.Data;
using UnityEngine;

namespace Galrevia.World
{
    public class EntityComponent : MonoBehaviour
    {
        private EntitiesComponent _entities;

        public string ResourceName { get; set; }
        public string DataString { get; set; }
        public Vector2Int ChunkCoords { get; set; }

        public void Initialize(string resourceName, string dataString, Vector2Int chunkCoords, EntitiesComponent entities)
        {
            ResourceName = resourceName;
            DataString = dataString;
            ChunkCoords = chunkCoords;
            _entities = entities;
        }

        public GameEntityData GetFullData()
        {
            // Position is read in world space, while rotation and scale are read as local values.
            GameEntityData result = new GameEntityData
            {
                ResourceName = ResourceName,
                DataString = DataString,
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
            // Depends on Initialize having set the owner; List.Remove does nothing if
            // ClearEntities already replaced the list.
            _entities.RemoveEntity(this);
        }
    }
}
