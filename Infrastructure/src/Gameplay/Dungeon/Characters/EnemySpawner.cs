/*
 * Spawns the enemies for one dungeon room. When the node calls for enemies, it picks one enemy
 * group for the floor depth from the EncounterTable. It then instantiates each enemy prefab
 * through the Zenject container at the room's spawn points and returns the created views. Bad data
 * is logged and leaves the list short or empty rather than throwing.
 */
using System.Collections.Generic;
using Core.Dungeon;
using Gameplay.Dungeon.Rooms;
using Infrastructure.Configs;
using UnityEngine;
using Zenject;

namespace Gameplay.Dungeon.Characters
{
    public class EnemySpawner
    {
        private readonly DiContainer _container;
        private readonly EncounterTable _table;

        public EnemySpawner(DiContainer container, EncounterTable table)
        {
            _container = container;
            _table = table;
        }

        public List<EnemyView> Spawn(RoomView room, Floor floor, FloorNode node)
        {
            List<EnemyView> spawned = new List<EnemyView>();

            if (!EncounterPicker.HasEnemies(node))
                return spawned;

            IReadOnlyList<EncounterTable.EnemyGroup> groups = _table.GetGroups(floor.Depth);
            // A negative index means the table has no groups for this depth, so the room stays
            // empty.
            int index = EncounterPicker.PickIndex(groups.Count, floor, node);
            if (index < 0)
            {
                Debug.LogError($"EnemySpawner: в EncounterTable нет наборов для глубины {floor.Depth}.", _table);
                return spawned;
            }

            List<EnemyConfig> enemies = groups[index].Enemies;

            if (room.EnemySpawns.Count == 0)
            {
                Debug.LogError($"EnemySpawner: у комнаты {room.name} не назначены Enemy Spawns.", room);
                return spawned;
            }

            for (int i = 0; i < enemies.Count; i++)
            {
                EnemyConfig config = enemies[i];
                if (config == null || config.Prefab == null)
                {
                    Debug.LogError($"EnemySpawner: в наборе глубины {floor.Depth} пустой враг или у врага нет префаба.", _table);
                    continue;
                }

                // Extra enemies share the last point. With 3 enemies and 2 points, the third uses
                // index Min(2, 1) = 1 and logs a warning.
                Transform spawn = room.EnemySpawns[Mathf.Min(i, room.EnemySpawns.Count - 1)];
                if (i >= room.EnemySpawns.Count)
                    Debug.LogWarning($"EnemySpawner: врагов больше, чем точек в {room.name}; {config.DisplayName} поставлен в последнюю точку.", room);

                // Zenject injects the prefab's dependencies, and parenting to the room keeps the
                // enemies under its transform.
                EnemyView view = _container.InstantiatePrefabForComponent<EnemyView>(
                    config.Prefab, spawn.position, spawn.rotation, room.transform);
                view.name = config.DisplayName;
                view.Setup(config);
                spawned.Add(view);
            }

            return spawned;
        }
    }
}
