// Stand-in of the game's server: where entities walk. Paths run over the map's walkable tiles
// (its walkmap), from tile centre to tile centre and on to the clicked point; a walking entity's
// position follows its path at its speed.
using System;
using System.Collections.Generic;
using System.Linq;
using Galrevia.World.Data;
using UnityEngine;

namespace GameServer
{
    public static class Movement
    {
        public const float TileSize = 3f;

        public static bool IsWalkable(GameTerrainData map, int tileX, int tileZ)
        {
            if (tileX < 0 || tileZ < 0 || tileX >= map.Size * 16 || tileZ >= map.Size * 16) return false;
            return map.Chunks[new Vector2Int(tileX / 16, tileZ / 16)].Walkmap[tileZ % 16 * 16 + tileX % 16] != 0;
        }

        private static (int, int) Tile(float x, float z) => ((int)Math.Floor(x / TileSize), (int)Math.Floor(z / TileSize));

        /// <summary>The waypoints from one point to another over walkable tiles, or null when there is no way.</summary>
        public static List<(float x, float z)> FindPath(GameTerrainData map, float fromX, float fromZ, float toX, float toZ)
        {
            (int, int) start = Tile(fromX, fromZ), goal = Tile(toX, toZ);
            if (!IsWalkable(map, goal.Item1, goal.Item2)) return null;
            var cameFrom = new Dictionary<(int, int), (int, int)> { [start] = start };
            var queue = new Queue<(int, int)>();
            queue.Enqueue(start);
            while (queue.Count > 0 && !cameFrom.ContainsKey(goal))
            {
                (int x, int z) = queue.Dequeue();
                for (int dx = -1; dx <= 1; dx++)
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        (int, int) next = (x + dx, z + dz);
                        if (cameFrom.ContainsKey(next) || !IsWalkable(map, next.Item1, next.Item2)) continue;
                        if (dx != 0 && dz != 0 && (!IsWalkable(map, x + dx, z) || !IsWalkable(map, x, z + dz))) continue;
                        cameFrom[next] = (x, z);
                        queue.Enqueue(next);
                    }
            }

            if (!cameFrom.ContainsKey(goal)) return null;
            var tiles = new List<(int x, int z)>();
            for ((int, int) t = goal; t != start; t = cameFrom[t]) tiles.Add(t);
            tiles.Reverse();
            List<(float x, float z)> path = tiles.Take(Math.Max(0, tiles.Count - 1)).Select(t => ((t.x + 0.5f) * TileSize, (t.z + 0.5f) * TileSize)).ToList();
            path.Add((toX, toZ));
            return path;
        }

        /// <summary>How far the path runs from the start.</summary>
        public static float Length((float x, float z) from, List<(float x, float z)> path)
        {
            float length = 0f;
            foreach ((float x, float z) to in path)
            {
                length += Vector2.Distance(new Vector2(from.x, from.z), new Vector2(to.x, to.z));
                from = to;
            }
            return length;
        }
    }

    public partial class ServerEntity
    {
        private readonly object _walkLock = new object();
        private List<(float x, float z)> _path = new List<(float x, float z)>();
        private (float x, float z) _pathStart;
        private DateTime _pathStartTime;

        public bool IsMoving
        {
            get
            {
                lock (_walkLock) return _path.Count > 0 && Position() != _path[^1];
            }
        }

        /// <summary>Where the entity is now along its path.</summary>
        public (float x, float z) Position()
        {
            lock (_walkLock)
            {
                float travelled = MoveSpeed * (float)(DateTime.UtcNow - _pathStartTime).TotalSeconds;
                (float x, float z) from = _path.Count == 0 ? (X, Z) : _pathStart;
                foreach ((float x, float z) to in _path)
                {
                    float leg = Vector2.Distance(new Vector2(from.x, from.z), new Vector2(to.x, to.z));
                    if (travelled < leg) return (from.x + (to.x - from.x) * travelled / leg, from.z + (to.z - from.z) * travelled / leg);
                    travelled -= leg;
                    from = to;
                }
                return from;
            }
        }

        /// <summary>Starts walking the path from where the entity is now; an empty path stops it.</summary>
        public void Walk(List<(float x, float z)> path)
        {
            lock (_walkLock)
            {
                (X, Z) = Position();
                _pathStart = (X, Z);
                _pathStartTime = DateTime.UtcNow;
                _path = path;
            }
        }
    }
}
