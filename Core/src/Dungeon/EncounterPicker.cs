using System;

namespace Core.Dungeon
{
    /// <summary>
    /// Выбор встречи комнаты по её сиду: тот же сид даёт тот же выбор на сохранении.
    /// </summary>
    public static class EncounterPicker
    {
        /// <summary>
        /// Индекс варианта по сиду этажа и номеру узла. -1, когда вариантов нет.
        /// </summary>
        public static int PickIndex(int optionsCount, Floor floor, FloorNode node)
        {
            if (optionsCount <= 0) return -1;
            // Same floor seed and node id always give the same index for the same options count.
            // Changing the count can change the pick. The arithmetic may overflow and wraps in an
            // unchecked context.
            var key = floor.Seed * 486187739 + node.Id * 16777619 + 1;
            return new Random(key).Next(optionsCount);
        }

        /// <summary>Можно ли там драться — и есть ли что разбирать экраном встречи.</summary>
        public static bool HasEnemies(FloorNode node)
        {
            return !node.IsCleared && (node.Type == RoomType.Fight || node.Type == RoomType.Boss);
        }
    }
}
