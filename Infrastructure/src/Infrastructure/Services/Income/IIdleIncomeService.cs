/*
 * Offers two ember sources. Passive income accrues at EmbersPerMinute and is claimed through
 * Collect. Manual hearth clicks are tied to StartVisit, with ClicksLeft, EmbersPerClick and
 * ClicksChanged.
 */
using System;
using Infrastructure.Services.Progress;
using Infrastructure.Services.SaveLoad;
using UnityEngine;
using Zenject;

namespace Infrastructure.Services.Income
{
    public interface IIdleIncomeService
    {
        float EmbersPerMinute { get; }

        int Collect();
        
        // --- Ручной сбор ---
        void StartVisit();
        int ClicksLeft { get; }
        int EmbersPerClick { get; }
        bool ClickHearth();

        event Action ClicksChanged;
    }
}
