namespace Core.Dungeon
{
    /// <summary>
    /// Stan sprintu. / Estado do sprint.
    /// </summary>
    public enum RunStatus
    {
        /// <summary>
        /// Combat ends a fight only on Dead. Returned and Victory don't end one.
        /// </summary>
        InProgress,
        Returned,
        Dead,
        Victory
    }
}
