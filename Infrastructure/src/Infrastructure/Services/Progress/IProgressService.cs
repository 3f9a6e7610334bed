/*
 * Tracks the ember balance with AddEmbers and TrySpend. It also holds boss-defeated and
 * epilogue-seen flags that this interface can only set, and raises Changed for listeners.
 */
using System;

namespace Infrastructure.Services.Progress
{
    /// <summary>Очки прогресса.</summary>
    public interface IProgressService
    {
        /// <summary>Очки прогресса (угли).</summary>
        int Embers { get; }

        bool BossDefeated { get; }

        event Action Changed;

        void AddEmbers(int amount);
        bool TrySpend(int amount);
        void MarkBossDefeated();

        /// <summary>Игрок уже видел концовку.</summary>
        bool EpilogueSeen { get; }
        void MarkEpilogueSeen();
    }
}
