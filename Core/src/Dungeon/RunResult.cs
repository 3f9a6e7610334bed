namespace Core.Dungeon
{
    /// <summary>Как кончился забег — экран итога и сохранение читают это, не комнату.</summary>
    public sealed class RunResult
    {
        public RunStatus Status { get; internal set; }
        public int Depth { get; internal set; }
        public int EmbersCollected { get; internal set; }
        public int EmbersKept { get; internal set; }
        /// <summary>
        /// Zero unless the run died: 75 collected and 37 kept gives 38 lost.
        /// </summary>
        public int EmbersLost => EmbersCollected - EmbersKept;
        public int RoomsCleared { get; internal set; }
        public int FlameLeft { get; internal set; }
    }
}
