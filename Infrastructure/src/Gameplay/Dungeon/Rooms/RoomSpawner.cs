/*
 * Builds the room for the current dungeon node. It destroys the previous room, takes the prefab
 * for the node's type from RoomsConfig, and instantiates it through the Zenject container so the
 * prefab's injections resolve. It then gives the room its node and a background, places the hero
 * and asks EnemySpawner for the enemies. Current and CurrentEnemies describe only the latest room,
 * and Clear resets both. The hero is an optional injection, so without one, rooms and enemies
 * still appear and placement is skipped.
 */
using System.Collections.Generic;
using Core.Dungeon;
using Gameplay.Dungeon.Characters;
using Infrastructure.Configs;
using UnityEngine;
using Zenject;

namespace Gameplay.Dungeon.Rooms
{
    /// <summary>Показывает комнату текущего узла: префаб по типу + ставит героя и врагов.</summary>
    public class RoomSpawner : MonoBehaviour
    {
        private DiContainer _container;
        private RoomsConfig _config;
        private EnemySpawner _enemySpawner;
        private HeroView _hero;

        public RoomView Current { get; private set; }

        /// <summary>
        /// Starts as an empty list, so readers never see null before the first room.
        /// </summary>
        public IReadOnlyList<EnemyView> CurrentEnemies { get; private set; } = new List<EnemyView>();

        [Inject]
        public void Construct(DiContainer container, RoomsConfig config, EnemySpawner enemySpawner,
            [InjectOptional] HeroView hero)
        {
            _container = container;
            _config = config;
            _enemySpawner = enemySpawner;
            _hero = hero;
        }

        /// <summary>Создаёт комнату типа node.Type, ставит героя и врагов. node — текущий узел путешествия.</summary>
        public RoomView Show(Floor floor, FloorNode node)
        {
            Clear();
            RoomView prefab = _config.GetPrefab(node.Type);
            // The previous room is already gone here, and a missing prefab is logged only for
            // nodes whose IsRoom is true. Other nodes just get null.
            if (prefab == null)
            {
                if (node.IsRoom)
                    Debug.LogError($"RoomSpawner: в RoomsConfig не назначен префаб для {node.Type}.", _config);
                return null;
            }
            Current = _container.InstantiatePrefabForComponent<RoomView>(prefab, transform);
            Current.name = $"Room {node.Id} ({node.Type})";
            Current.Setup(node, _config.PickBackground(floor, node));
            // Boss nodes may use a prefab marked Fight without a warning. Any other mismatch is
            // logged and the room is still used.
            if (Current.Type != node.Type && (node.Type != RoomType.Boss || Current.Type != RoomType.Fight))
                Debug.LogWarning(
                    $"RoomSpawner: префаб {prefab.name} помечен как {Current.Type}, а комната — {node.Type}.",
                    prefab);
            PlaceHero(Current);
            CurrentEnemies = _enemySpawner.Spawn(Current, floor, node);
            return Current;
        }

        public void Clear()
        {
            if (Current != null) Destroy(Current.gameObject);
            Current = null;
            // A fresh empty list is assigned, leaving any list handed out earlier unchanged.
            CurrentEnemies = new List<EnemyView>();
        }

        private void PlaceHero(RoomView room)
        {
            if (_hero == null) return;
            if (room.PlayerSpawn != null)
                _hero.PlaceAt(room.PlayerSpawn);
            else
            {
                // Without a spawn point, the hero goes to the room object's own position.
                Debug.LogWarning($"RoomSpawner: у комнаты {room.name} не назначен Player Spawn, герой поставлен в её центр.", room);
                _hero.PlaceAt(room.transform.position);
            }
        }
    }
}
