/*
 * Spawns and tracks cube entities for a terrain from GameTerrainData, keeping each one's chunk
 * coordinates so groups can be shown or hidden as the visible chunk region changes. Initialize
 * must run first because CreateEntity reads the terrain to map positions to chunks, and each
 * EntityComponent removes itself from the list when destroyed.
 */
using Galrevia.Utility;
using Galrevia.World.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Galrevia.World
{
    public class EntitiesComponent : MonoBehaviour
    {
        public IReadOnlyList<EntityComponent> Ents => _ents;
        protected List<EntityComponent> _ents = new List<EntityComponent>();
        protected TerrainComponent _terrain;

        public void Initialize(GameTerrainData data, TerrainComponent terrain)
        {
            _terrain = terrain;
            // Reinitializing discards entities from a previous load before spawning the new set.
            if (_ents.Count > 0) ClearEntities();

            foreach (GameEntityData entity in data.Entities)
            {
                Vector3 pos = new Vector3(entity.PositionX, entity.PositionY, entity.PositionZ);
                Vector3 rot = new Vector3(entity.RotationX, entity.RotationY, entity.RotationZ);
                Vector3 scale = new Vector3(entity.ScaleX, entity.ScaleY, entity.ScaleZ);

                CreateEntity(entity.ResourceName, entity.DataString, pos, rot, scale);
            }
        }

        public void ClearEntities()
        {
            // Iterates a snapshot and then swaps in a new list, so the RemoveEntity calls that
            // Unity's deferred destruction triggers later act on a list that no longer holds these
            // entities.
            foreach (EntityComponent ent in _ents.ToList())
            {
                Object.Destroy(ent.gameObject);
            }
            _ents = new List<EntityComponent>();
        }

        public virtual EntityComponent CreateEntity(string resourceName, string dataString, Vector3 position, Vector3 eulerAngles, Vector3 scale)
        {
            GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
            obj.name = "Entity (" + resourceName + ")";
            // Local transform values are set while the object still has no parent, so they are
            // world values; SetParent with worldPositionStays true then keeps that world placement
            // under this component.
            obj.transform.localPosition = position;
            obj.transform.localEulerAngles = eulerAngles;
            obj.transform.localScale = scale;
            obj.transform.SetParent(transform, true);

            Vector2Int chunkPos = _terrain.WorldPositionToChunkCoords(position);

            EntityComponent entComponent = obj.AddComponent<EntityComponent>();
            entComponent.Initialize(resourceName, dataString, chunkPos, this);
            AddEntity(entComponent);
            return entComponent;
        }

        public void AddEntity(EntityComponent ent)
        {
            _ents.Add(ent);
        }

        public void RemoveEntity(EntityComponent ent)
        {
            _ents.Remove(ent);
        }

        public void OnVisibleChunkRegionChanged(List<Vector2Int> visibleChunks)
        {
            int count = _ents.Count();
            for (int i = 0; i < count; i++)
            {
                EntityComponent entComp = _ents[i];
                // An entity is active only when its chunk appears in the list; an empty list hides
                // every entity.
                entComp.gameObject.SetActive(visibleChunks.Contains(entComp.ChunkCoords));
            }
        }
    }
}
