/*
 * Starts dungeon runs and settles their outcome. StartRun builds settings from the balance config
 * with upgrade effects applied, creates a run seeded from one shared random generator, and listens
 * for the run's Finished event. When a run finishes, the service drops it, stores the result as
 * unseen, and adds the kept embers to progress, marking the boss defeated on victory.
 */
using System;
using Core.Dungeon;
using Core.Economy;
using Infrastructure.Configs;
using Infrastructure.Services.Progress;
using Infrastructure.Services.Upgrades;
using UnityEngine;

namespace Infrastructure.Services.Run
{
    /// <summary>
    /// Жизненный цикл забега: создаёт <see cref="DungeonRun"/> из этажей и баланса,
    /// хранит последний результат, переносит угольки в прогресс.
    /// </summary>
    public class RunService : IRunService
    {
        private readonly FloorGenerator _generator;
        private readonly BalanceConfig _balance;
        private readonly IProgressService _progress;
        private readonly IUpgradeService _upgrades;
        private readonly System.Random _seeds = new System.Random();
        private readonly GameConfig _game;

        public RunService(FloorGenerator generator, BalanceConfig balance, IProgressService progress, IUpgradeService upgrades, GameConfig game)
        {
            _game = game;
            _generator = generator;
            _balance = balance;
            _progress = progress;
            _upgrades = upgrades;
        }

        public DungeonRun Current { get; private set; }
        public RunResult LastResult { get; private set; }
        public bool HasUnseenResult { get; private set; }

        public DungeonRun StartRun()
        {
            // Starting a run while another is current unsubscribes from the old run, so its later
            // finish no longer reaches this service.
            if (Current != null) Current.Finished -= OnFinished;

            BalanceSettings settings = _balance.ToSettings();
            // Effects are applied to the settings from this ToSettings call before the run is
            // built from them.
            _upgrades.Effects.ApplyTo(settings); // улучшения — в настройки забега

            // Each run gets a new seed from the System.Random created with the service. The
            // starting flame is read from the adjusted settings, so any upgrade to StartFlame
            // applies.
            Current = new DungeonRun(_generator, settings, _seeds.Next(), settings.StartFlame);
            Current.Finished += OnFinished;

            Current.Invulnerable = _game.GodMode;
            if (_game.GodMode)
                Debug.LogWarning("[Тест] Бесконечное пламя включено (GameConfig → God Mode).");
            return Current;
        }

        public void MarkResultSeen() => HasUnseenResult = false;

        private void OnFinished(RunResult result)
        {
            // Current is cleared as soon as the run reports its end, so ExitLosesRun and other
            // callers see no active run afterwards.
            Current.Finished -= OnFinished;
            Current = null;

            LastResult = result;
            HasUnseenResult = true;
            _progress.AddEmbers(result.EmbersKept);
            if (result.Status == RunStatus.Victory)
                _progress.MarkBossDefeated();
        }
    }
}
