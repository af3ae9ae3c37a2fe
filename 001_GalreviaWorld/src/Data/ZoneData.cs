/*
 * Holds the list of zone entries, each with a name, a parent zone id, music and ambience ids, a
 * tint and a rest flag. It also holds a counter kept alongside that list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galrevia.World.Data
{
    public class ZoneData
    {
        public ulong ZoneIdCounter { get; set; }

        public List<ZoneDataEntry> Entries { get; set; } = new List<ZoneDataEntry>();

        public struct ZoneDataEntry
        {
            public ulong Id { get; set; }
            public string Name { get; set; }

            public ulong ParentZoneId { get; set; }

            public byte MusicTrackId { get; set; }
            public byte AmbienceId { get; set; }

            public float ColorR { get; set; }
            public float ColorG { get; set; }
            public float ColorB { get; set; }

            public bool IsRestZone { get; set; }

            /// <summary>
            /// Color is rebuilt from the three floats on every read, with Unity's default alpha of
            /// 1.
            /// </summary>
            public Color Color => new Color(ColorR, ColorG, ColorB);
        }

        public ZoneData()
        {
            // The counter starts at 1 while the root entry added below takes id 0 and uses 0 as
            // its own parent id.
            ZoneIdCounter = 1;
            Entries = new List<ZoneDataEntry>();
            Entries.Add(new ZoneDataEntry() { Id = 0, Name = "Root Zone", ParentZoneId = 0, MusicTrackId = 0, AmbienceId = 0, ColorR = 0.1f, ColorG = 0.5f, ColorB = 0.1f, IsRestZone = false });
        }
    }
}
