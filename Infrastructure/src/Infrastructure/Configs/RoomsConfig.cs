/*
 * Maps room types to prefabs and picks room backgrounds. The boss room falls back to the fight
 * prefab, and unknown types get null. Backgrounds come from a generator seeded with the floor seed
 * and the node id, so the same room on the same floor always shows the same sprite.
 */
using System.Collections.Generic;
using Core.Dungeon;
using Gameplay.Dungeon.Rooms;
using UnityEngine;

namespace Infrastructure.Configs
{
    [CreateAssetMenu(fileName = "RoomsConfig", menuName = "Configs/Rooms Config")]
    public class RoomsConfig : ScriptableObject
    {
        [Header("Префабы комнат")]
        public RoomView FightRoom;
        public RoomView ChestRoom;
        public RoomView RestRoom;
        public RoomView TrapRoom;

        [Tooltip("Если не назначен — для зала босса берётся префаб боя")]
        public RoomView BossRoom;

        [Header("Фоны")]
        [Tooltip("Фон зала босса. Если пусто — берётся случайный из общего списка")]
        public Sprite BossBackground;

        [Tooltip("Общий список фонов для всех комнат; выбирается случайно")]
        public List<Sprite> Backgrounds = new();

        public RoomView GetPrefab(RoomType type) => type switch
        {
            RoomType.Fight => FightRoom,
            RoomType.Chest => ChestRoom,
            RoomType.Rest => RestRoom,
            RoomType.Trap => TrapRoom,
            RoomType.Boss => BossRoom != null ? BossRoom : FightRoom,
            _ => null
        };

        public Sprite PickBackground(Floor floor, FloorNode node)
        {
            if (node.Type == RoomType.Boss && BossBackground != null)
                return BossBackground;

            if (Backgrounds == null || Backgrounds.Count == 0)
                return null;

            // Multiplying by primes keeps neighbouring seeds and ids apart. For example, seed 2
            // and node 3 give 62 + 23757 = 23819.
            var rng = new System.Random(floor.Seed * 31 + node.Id * 7919);
            return Backgrounds[rng.Next(Backgrounds.Count)];
        }
    }
}
