/*
 * Keeps the player's embers and story flags in save data, saving and raising Changed after every
 * change. In GodMode, read from GameConfig, Embers reports a fixed large amount and spending
 * succeeds without deducting. Earned embers still accumulate in the save in that mode.
 */
using System;
using Infrastructure.Configs;
using Infrastructure.Services.SaveLoad;

namespace Infrastructure.Services.Progress
{
    public class ProgressService : IProgressService
    {
        private readonly ISaveService _save;
        private readonly GameConfig _game;

        private const int GodModeEmbers = 999999;

        public ProgressService(ISaveService save, GameConfig game)
        {
            _save = save;
            _game = game;
        }

        /// <summary>Тестовый режим: угольки не тратятся, в цене/покупке горят как «бесконечные» (не в сейве).</summary>
        private bool GodMode => _game != null && _game.GodMode;

        private ProgressData Data => _save.Data.Progress;

        public int Embers => GodMode ? GodModeEmbers : Data.Embers;
        public bool BossDefeated => Data.BossDefeated;

        public event Action Changed;

        public void AddEmbers(int amount)
        {
            // Zero or negative amounts are ignored, with no save and no Changed event.
            if (amount <= 0) return;
            Data.Embers += amount;
            Commit();
        }

        public bool TrySpend(int amount)
        {
            // Example: with 50 embers, TrySpend(80) fails and TrySpend(0) succeeds, still saving
            // and raising Changed; in GodMode any amount up to 999999 passes.
            if (amount < 0 || Embers < amount) return false;
            if (!GodMode) Data.Embers -= amount; // в тестовом режиме цену не списываем
            Commit();
            return true;
        }

        public void MarkBossDefeated()
        {
            if (Data.BossDefeated) return;
            Data.BossDefeated = true;
            Commit();
        }

        public bool EpilogueSeen => Data.EpilogueSeen;

        public void MarkEpilogueSeen()
        {
            if (Data.EpilogueSeen) return;
            Data.EpilogueSeen = true;
            Commit();
        }

        private void Commit()
        {
            _save.Save();
            Changed?.Invoke();
        }
    }
}
