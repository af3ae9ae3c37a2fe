/*
 * A generic pool that reuses deactivated instances of a prefab component instead of instantiating
 * new ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelteTo.UI
{
    public class GameObjectPool<T> where T : MonoBehaviour
    {
        private GameObject _prefab;

        private List<T> _active = new();
        private List<T> _inactive = new();

        public GameObjectPool(GameObject prefab)
        {
            _prefab = prefab;
        }

        public T InstantiateWithParent(Transform parent)
        {
            T instance;
            // New instances are cloned under the given parent, and T is taken from the clone's
            // root object.
            if(_inactive.Count == 0)
                instance = Object.Instantiate(_prefab, parent).GetComponent<T>();
            else
            {
                // Takes the most recently released instance from the end of the list and reparents
                // it without keeping its world position.
                instance = _inactive[^1];
                _inactive.RemoveAt(_inactive.Count - 1);
                instance.transform.SetParent(parent, false);
            }

            instance.gameObject.SetActive(true);
            _active.Add(instance);
            return instance;
        }

        /// <summary>
        /// Only deactivates the object and returns it to the pool; the GameObject itself is never
        /// destroyed.
        /// </summary>
        public void Destroy(T obj)
        {
            obj.gameObject.SetActive(false);
            _active.Remove(obj);
            _inactive.Add(obj);
        }

        public void DestroyAll()
        {
            foreach (var obj in _active)
            {
                obj.gameObject.SetActive(false);
                _inactive.Add(obj);
            }
            _active.Clear();
        }
    }
}
