/*
 * Holds a class title and four one-byte class values, which Deserialize reads from a network
 * message into a new instance.
 */
using VelteTo.Network;

namespace VelteTo
{
    public class ClassStats
    {
        public string ClassTitle { get; set; }

        public byte ClassArtisan { get; set; }

        public byte ClassExplorer { get; set; }

        public byte ClassWarrior { get; set; }

        public byte ClassAscetic { get; set; }

        public static ClassStats Deserialize(NetworkBufferReader reader)
        {
            var stats = new ClassStats();
            // Read in wire order: the title string first, then the artisan, explorer, warrior and
            // ascetic bytes; reordering would misassign or misalign the values.
            stats.ClassTitle = reader.ReadString();
            stats.ClassArtisan = reader.ReadUInt8();
            stats.ClassExplorer = reader.ReadUInt8();
            stats.ClassWarrior = reader.ReadUInt8();
            stats.ClassAscetic = reader.ReadUInt8();
            
            return stats;
        }
    }
}
