namespace Core.Dungeon
{
    /// <summary>
    /// Typ pokoju. / Tipo de sala.
    /// </summary>
    public enum RoomType
    {
        /// <summary>
        /// Values follow declaration order from zero.
        /// </summary>
        Entrance,
        Stairs,
        Fight,
        Chest,
        Rest,
        Trap,
        Boss
    }
}
