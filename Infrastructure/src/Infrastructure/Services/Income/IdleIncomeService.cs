using System;
using Infrastructure.Configs;
using Infrastructure.Services.Progress;
using Infrastructure.Services.SaveLoad;
using Infrastructure.Services.Upgrades;
using Infrastructure.StateMachine;
using Infrastructure.StateMachine.States;
using UnityEngine;
using Zenject;

namespace Infrastructure.Services.Income
{
    /// <summary>
    /// Реализация <see cref="IIdleIncomeService"/>.
    /// Копит секунды, пока игрок в деревне или в подземелье, для пассивного дохода (<see cref="EmbersPerMinute"/>),
    /// и считает клики по очагу за визит.
    /// </summary>
    public class IdleIncomeService : IIdleIncomeService, ITickable
    {
        private readonly IProgressService _progress;
        private readonly IUpgradeService _upgrades;
        private readonly BalanceConfig _balance;
        private readonly GameStateMachine _stateMachine;
        private readonly ISaveService _save;

        /// <summary>
        /// Unpaid seconds are kept in memory only, not in the save.
        /// </summary>
        private float _pendingSeconds;

        public IdleIncomeService(IProgressService progress, IUpgradeService upgrades, BalanceConfig balance,
                                 GameStateMachine stateMachine, ISaveService save)
        {
            _save = save;
            _progress = progress;
            _upgrades = upgrades;
            _balance = balance;
            _stateMachine = stateMachine;
        }

        public float EmbersPerMinute => _upgrades.Effects.EmbersPerMinute;

        /// <summary>Клики по очагу за текущий визит — хранятся в сейве.</summary>
        private int ClicksThisVisit
        {
            get => _save.Data.Progress.HearthClicks;
            // Every change is written to the save at once.
            set { _save.Data.Progress.HearthClicks = value; _save.Save(); }
        }

        /// <summary>Сколько кликов осталось за визит.</summary>
        public int ClicksLeft => Math.Max(0, _balance.HearthClicksPerVisit - ClicksThisVisit);

        /// <summary>Добыча клика: база из баланса + бонус улучшений.</summary>
        public int EmbersPerClick => _balance.HearthClickEmbers + _upgrades.Effects.HearthClickBonus;

        public void Tick()
        {
            // Время копится и в деревне, и в подземелье
            if (_stateMachine.IsIn<VillageState>() || _stateMachine.IsIn<DungeonState>())
                _pendingSeconds += Time.unscaledDeltaTime;

            // The reset happens only when the count is nonzero, so the save is not written every
            // frame in the dungeon.
            if (_stateMachine.IsIn<DungeonState>() && ClicksThisVisit != 0)
            {
                ClicksThisVisit = 0; // в подземелье счётчик кликов визита сбрасывается
                ClicksChanged?.Invoke();
            }
        }

        /// <summary>Выплачивает накопленный пассивный доход целыми угольками.</summary>
        public int Collect()
        {
            float perMinute = EmbersPerMinute;
            // Pending time is dropped, so enabling income later does not pay for the past.
            if (perMinute <= 0f) { _pendingSeconds = 0f; return 0; } // пассивки нет — копить нечего

            // Example: 4 per minute gives 15 s per ember. 50 s pending pays 3 embers and leaves 5
            // s.
            float secondsPerEmber = 60f / perMinute;
            int earned = Mathf.FloorToInt(_pendingSeconds / secondsPerEmber);
            if (earned <= 0) return 0;

            // Only paid-for time is subtracted, and the remainder carries over to the next
            // Collect.
            _pendingSeconds -= earned * secondsPerEmber;
            _progress.AddEmbers(earned);
            return earned;
        }

        public event Action ClicksChanged;

        /// <summary>Начало визита: оповещает подписчиков.</summary>
        public void StartVisit()
        {
            ClicksChanged?.Invoke();
        }

        /// <summary>Клик по очагу: начисляет угольки за клик. False — клики визита исчерпаны.</summary>
        public bool ClickHearth()
        {
            if (ClicksLeft <= 0) return false;

            ClicksThisVisit++;
            _progress.AddEmbers(EmbersPerClick);
            ClicksChanged?.Invoke();
            return true;
        }
    }
}
