/*
 * A ScriptableObject that maps dungeon depths to possible enemy groups. GetGroups picks the entry
 * with the largest Depth that does not exceed the requested depth, whatever order the list is in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure.Configs
{
    /// <summary>
    /// Какие враги на каких глубинах. Берётся ближайшая запись, чья глубина
    /// не больше текущей.
    /// </summary>
    [CreateAssetMenu(fileName = "EncounterTable", menuName = "Configs/Encounter Table")]
    public class EncounterTable : ScriptableObject
    {
        [Serializable]
        public class EnemyGroup
        {
            [Tooltip("Враги этого набора по порядку точек спавна")]
            public List<EnemyConfig> Enemies = new List<EnemyConfig>();
        }

        [Serializable]
        public class DepthEncounters
        {
            [Min(1)] public int Depth = 1;
            public List<EnemyGroup> Groups = new List<EnemyGroup>();
        }

        public List<DepthEncounters> Depths = new List<DepthEncounters>();

        public IReadOnlyList<EnemyGroup> GetGroups(int depth)
        {
            DepthEncounters best = null;
            foreach (DepthEncounters entry in Depths)
            {
                // Example: with entries for depths 1, 3 and 5, depth 4 selects 3. If two entries
                // share a depth, the first one wins because the comparison is strict.
                if (entry.Depth > depth) continue;
                if (best == null || entry.Depth > best.Depth) best = entry;
            }

            // Returns the entry's own list, not a copy. When no entry qualifies, such as depth 0
            // or an empty table, it returns an empty array.
            return best != null ? best.Groups : Array.Empty<EnemyGroup>();
        }
    }
}
