using System;

namespace Core.Dungeon
{
    /// <summary>Параметры процедурного этажа.</summary>
    public sealed class FloorGenerationSettings
    {
        /// <summary>Комнат между очагом и лестницей (без самих стартового и конечного узлов).</summary>
        public int MinRooms = 2;

        /// <summary>
        /// Inclusive upper bound; the generator rolls Next(MinRooms, MaxRooms + 1).
        /// </summary>
        public int MaxRooms = 4;

        /// <summary>Минимум коридоров от очага до лестницы: 2 — между ними хотя бы одна комната.</summary>
        public int MinStairsDistance = 2;

        /// <summary>Начиная с какой глубины этаж — это спальня босса, а не процедурный этаж.</summary>
        public int BossDepth = 5;

        /// <summary>Веса типов комнат — нули не выпадают, но <see cref="RoomType.Fight"/> есть всегда.</summary>
        public int FightWeight = 50;

        /// <summary>
        /// A room's chance is its weight over the allowed total. Defaults 50/20/15/15 make half the
        /// rooms fights.
        /// </summary>
        public int ChestWeight = 20;
        public int RestWeight = 15;
        public int TrapWeight = 15;

        /// <summary>Верхняя граница по <see cref="RoomType.Chest"/>, &lt; 0 — без границы; 0 — ни одного.</summary>
        public int MaxChests = -1;

        /// <summary>Верхняя граница по <see cref="RoomType.Trap"/>, &lt; 0 — без границы; 0 — ни одного.</summary>
        public int MaxTraps = -1;

        /// <summary>Верхняя граница по <see cref="RoomType.Rest"/>, &lt; 0 — без границы; 0 — ни одного.</summary>
        public int MaxRests = -1;

        /// <summary>Сколько попыток дать генератору, прежде чем сдаться.</summary>
        public int MaxAttempts = 100;

        /// <summary>
        /// Бросает вместо того, чтобы чинить молча.
        /// </summary>
        public void Validate()
        {
            // MaxAttempts and the per-type caps are not checked here.
            if (MinRooms < 1 || MaxRooms < MinRooms)
                throw new ArgumentException($"Неверное число комнат: {MinRooms}–{MaxRooms}.");
            if (MinStairsDistance < 1)
                throw new ArgumentException("MinStairsDistance должен быть не меньше 1.");
            // With MaxRooms 4 a floor has at most 6 nodes, so the farthest is 5 corridors away. A
            // larger MinStairsDistance could never be met.
            if (MinStairsDistance > MaxRooms + 1)
                throw new ArgumentException($"Лестницу нельзя поставить на {MinStairsDistance} шагов при максимуме {MaxRooms} комнат.");
            if (BossDepth < 1) throw new ArgumentException("BossDepth должен быть не меньше 1.");
            if (FightWeight < 0 || ChestWeight < 0 || RestWeight < 0 || TrapWeight < 0
                || FightWeight + ChestWeight + RestWeight + TrapWeight == 0)
                throw new ArgumentException("Веса комнат должны быть неотрицательными и не все нулевые.");
        }
    }
}
