/*
 * A ScriptableObject of floor-generation numbers for a dungeon: room count range, stairs distance,
 * boss depth, room-type weights and per-floor caps. ToSettings copies every field into a new
 * FloorGenerationSettings. OnValidate keeps MaxRooms from falling below MinRooms.
 */
using Core.Dungeon;
using UnityEngine;

namespace Infrastructure.Configs
{
    /// <summary>
    /// Генерация подземелья: размер и сложность этажа. Враги по глубинам
    /// задаются отдельной таблицей (EncounterTable).
    /// </summary>
    [CreateAssetMenu(fileName = "DungeonConfig", menuName = "Configs/Dungeon Config")]
    public class DungeonConfig : ScriptableObject
    {
        [Header("Этаж")]
        [Tooltip("Комнат с содержимым на этаже (без входа и лестницы)")]
        [Min(1)] public int MinRooms = 2;
        [Min(1)] public int MaxRooms = 4;

        [Tooltip("Лестница не ближе этого числа шагов от входа")]
        [Min(1)] public int MinStairsDistance = 2;

        [Tooltip("Глубина зала босса; глубины до неё — обычные этажи")]
        [Min(1)] public int BossDepth = 5;

        [Header("Веса типов комнат")]
        [Min(0)] public int FightWeight = 50;
        [Min(0)] public int ChestWeight = 20;
        [Min(0)] public int RestWeight = 15;
        [Min(0)] public int TrapWeight = 15;

        /// <summary>
        /// These caps have no Min attribute, so the inspector accepts −1 for "no limit" as the
        /// header describes.
        /// </summary>
        [Header("Не больше на одном этаже (−1 — без ограничения)")]
        public int MaxChests = 2;
        public int MaxTraps = 2;
        public int MaxRests = 1;

        /// <summary>
        /// Fields are copied one to one into a new object on each call.
        /// </summary>
        public FloorGenerationSettings ToSettings()
        {
            return new FloorGenerationSettings
            {
                MinRooms = MinRooms,
                MaxRooms = MaxRooms,
                MinStairsDistance = MinStairsDistance,
                BossDepth = BossDepth,
                FightWeight = FightWeight,
                ChestWeight = ChestWeight,
                RestWeight = RestWeight,
                TrapWeight = TrapWeight,
                MaxChests = MaxChests,
                MaxTraps = MaxTraps,
                MaxRests = MaxRests
            };
        }

        void OnValidate()
        {
            // This only pushes MaxRooms up. For example, MinRooms 5 with MaxRooms 3 makes MaxRooms
            // 5. Lowering MinRooms leaves MaxRooms unchanged.
            if (MaxRooms < MinRooms) MaxRooms = MinRooms;
        }
    }
}
