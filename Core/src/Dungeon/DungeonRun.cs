using System;
using System.Linq;
using Core.Economy;

namespace Core.Dungeon
{
    /// <summary>Спуск под землю: от очага вниз, этаж за этажом.</summary>
    public sealed class DungeonRun
    {
        private readonly FloorGenerator _generator;
        private readonly BalanceSettings _balance;

        /// <summary>
        /// EnterDepth runs inside the constructor, so its FloorEntered, NodeEntered and Changed
        /// reach no subscriber. Read Floor and Current directly after construction.
        /// </summary>
        public DungeonRun(FloorGenerator generator, BalanceSettings balance, int runSeed, int startFlame)
        {
            _generator = generator;
            _balance = balance;
            RunSeed = runSeed;
            StartFlame = startFlame;
            Flame = startFlame;
            EnterDepth(1);
        }

        #region Состояние

        /// <summary>Сид забега: этажи от него не меняются, сколько раз ни сгенерируй.</summary>
        public int RunSeed { get; }

        public int Depth { get; private set; }
        public Floor Floor { get; private set; }
        public FloorNode Current { get; private set; }
        public RunStatus Status { get; private set; }
        public bool IsFinished => Status != RunStatus.InProgress;

        /// <summary>Итог забега; null, пока идёт.</summary>
        public RunResult Result { get; private set; }

        /// <summary>Главная шкала. При нуле — смерть.</summary>
        public int Flame { get; private set; }
        /// <summary>
        /// StartFlame doubles as the cap: healing never lifts Flame above it.
        /// </summary>
        public int StartFlame { get; }

        /// <summary>Пламя не тратится.</summary>
        public bool Invulnerable { get; set; }

        public int MaxFlame => StartFlame;
        /// <summary>
        /// With start 100 and threshold 0.3, flame below 30 counts as low.
        /// </summary>
        public bool IsLowFlame => Flame < StartFlame * _balance.LowFlameThreshold;

        /// <summary>Угли, набранные за забег. Часть сгорит, если не вернуться.</summary>
        public int Loot { get; private set; }

        public int RoomsCleared { get; private set; }

        /// <summary>Множитель трофеев на текущем этаже.</summary>
        public float LootMultiplier => _balance.LootMultiplier(Depth);
        /// <summary>
        /// True at BossDepth and every depth past it.
        /// </summary>
        public bool IsBossDepth => Depth >= _generator.BossDepth;

        /// <summary>Во сколько обойдётся возвращение к очагу.</summary>
        public int ReturnCost => (int)Math.Floor(_balance.ReturnCostPerDepth * Depth + 1e-6);

        /// <summary>Можно ли сейчас спуститься глубже.</summary>
        public bool IsAtStairs => !IsFinished && Current.Type == RoomType.Stairs;

        /// <summary>
        /// Entrance and stairs never need resolving. Any other node does until cleared, visited or
        /// not.
        /// </summary>
        public bool CurrentNeedsResolving => !IsFinished && Current.IsRoom && !Current.IsCleared;
        public int CorridorCost => _balance.CorridorCost;

        #endregion

        /// <summary>
        /// Во что обойдётся шаг в <paramref name="target"/>: в ещё не посещённый узел —
        /// цена коридора, в посещённый — бесплатно.
        /// </summary>
        public int MoveCost(FloorNode target)
        {
            // A null target is priced as an unvisited node.
            return target == null || !target.IsVisited
                ? _balance.CorridorCost
                : 0;
        }

        public float NextLootMultiplier => _balance.LootMultiplier(Depth + 1);
        public bool NextIsBoss => Depth + 1 >= _generator.BossDepth;

        public int RestHeal => _balance.RestHeal;
        public int RestCost => _balance.RestCost;
        public bool CanRest => CurrentNeedsResolving && Current.Type == RoomType.Rest && Loot >= _balance.RestCost;

        #region События

        /// <summary>Пришли на новый этаж.</summary>
        public event Action<Floor> FloorEntered;

        /// <summary>Наступил на узел — слой начнёт с этого встречу.</summary>
        public event Action<FloorNode> NodeEntered;

        public event Action Changed;
        public event Action<RunResult> Finished;

        #endregion

        #region Команды

        /// <summary>Следующий узел на пути к выходу этажа; null, если его нет.</summary>
        public FloorNode NextOnPath()
        {
            // Both an unreachable exit and standing on the exit give a path of length under 2,
            // hence null.
            var path = Floor.FindPath(Current, Floor.Exit);
            return path.Count > 1 ? path[1] : null;
        }

        /// <summary>
        /// Шаг в соседний узел: в новый — с платой за коридор, в знакомый — бесплатно.
        /// </summary>
        public bool MoveTo(FloorNode target)
        {
            // Only a direct neighbour, compared by reference, can be stepped to.
            if (IsFinished || target == null || !IsNeighbour(target)) return false;

            // The cost is read before the node is marked visited; otherwise every step would be
            // free.
            var cost = MoveCost(target);
            Current = target;
            Current.IsVisited = true;
            // SpendFlame raises Changed or ends the run itself. The free branch raises it here, so
            // each step notifies once.
            if (cost > 0) SpendFlame(cost);
            else Changed?.Invoke();

            // A corridor can burn the last flame; a finished run gets no NodeEntered.
            if (IsFinished) return true;

            NodeEntered?.Invoke(Current);
            return true;
        }

        /// <summary>На следующий этаж — только с лестницы.</summary>
        public bool Descend()
        {
            if (!IsAtStairs) return false;
            EnterDepth(Depth + 1);
            return true;
        }

        /// <summary>
        /// Возвращение к костру: плата растёт с глубиной, не хватит пламени — смерть.
        /// </summary>
        public void ReturnToHearth()
        {
            if (IsFinished) return;
            // Invulnerable returns are free. Reaching exactly zero on the way home counts as
            // death, not a return.
            if (!Invulnerable) Flame -= ReturnCost;
            if (Flame <= 0)
            {
                Die();
                return;
            }

            Finish(RunStatus.Returned);
        }

        /// <summary>Побывали и не вернулись — накопленное частично сгорает.</summary>
        public void Abandon()
        {
            // Abandoning is death, so DeathLootLoss applies.
            if (!IsFinished) Die();
        }

        /// <summary>Сундук открыт, шип — прошёл. Бой закрывается отдельными командами.</summary>
        public bool ResolveRoom()
        {
            if (!CurrentNeedsResolving) return false;

            switch (Current.Type)
            {
                case RoomType.Chest:
                    // Depth 3 with key bonus 0.2 pays 30 × 1.5 × 1.2 = 54.
                    Loot += BalanceSettings.Round(_balance.ChestEmbers * LootMultiplier * (1f + _balance.ChestBonus));
                    ClearCurrent();
                    return true;
                case RoomType.Trap:
                    // Cleared before the damage, so a trap that kills still counts in RoomsCleared
                    // of the result.
                    ClearCurrent();
                    SpendFlame(_balance.TrapDamage);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Победа в заурядном бою.</summary>
        public bool WinFight(int flameReward, int emberReward)
        {
            if (!CurrentNeedsResolving || Current.Type != RoomType.Fight) return false;
            // Fight rewards are used as given, without LootMultiplier.
            GainFlame(flameReward);
            Loot += emberReward;
            ClearCurrent();
            return true;
        }

        public bool WinBoss()
        {
            if (!CurrentNeedsResolving || Current.Type != RoomType.Boss) return false;
            // The boss pays BossEmbers × LootMultiplier and ends the run as Victory with no loot
            // burned.
            Loot += BalanceSettings.Round(_balance.BossEmbers * LootMultiplier);
            ClearCurrent();
            Finish(RunStatus.Victory);
            return true;
        }

        /// <summary>Отдых в комнате отдыха за угли.</summary>
        public bool Rest()
        {
            if (!CanRest) return false;
            // Paid in full even at full flame, since the heal is capped at MaxFlame.
            Loot -= _balance.RestCost;
            GainFlame(_balance.RestHeal);
            ClearCurrent();
            return true;
        }

        /// <summary>
        /// Отказ обойдётся бесплатно: угли не потрачены, пламени не прибыло.
        /// </summary>
        public bool SkipRest()
        {
            // Skipping clears the room, so it cannot be rested in later.
            if (!CurrentNeedsResolving || Current.Type != RoomType.Rest) return false;
            ClearCurrent();
            return true;
        }

        #endregion

        #region Команды, которые шлёт бой

        /// <summary>Потеря пламени в бою.</summary>
        internal void CombatLoseFlame(int amount)
        {
            // Non-positive hits are ignored and raise no Changed.
            if (IsFinished || amount <= 0) return;
            SpendFlame(amount);
        }

        internal void CombatGainFlame(int amount)
        {
            if (IsFinished || amount <= 0) return;
            GainFlame(amount);
            // GainFlame raises no event itself, so this notifies.
            Changed?.Invoke();
        }

        internal void CombatGainKill(int flame, int embers)
        {
            // Flame passes through GainFlame, which ignores non-positive values. Embers are added
            // as given.
            if (IsFinished) return;
            GainFlame(flame);
            Loot += embers;
            Changed?.Invoke();
        }

        #endregion

        #region Внутренности

        /// <summary>
        /// Вход на глубину: новый этаж и старт у его входа.
        /// </summary>
        private void EnterDepth(int depth)
        {
            Depth = depth;
            // The floor seed depends only on run seed and depth, so re-entering a depth rebuilds
            // the same floor.
            Floor = _generator.Generate(depth, FloorGenerator.FloorSeed(RunSeed, depth));
            Current = Floor.Entrance;
            // The entrance starts visited, so stepping back onto it is free.
            Current.IsVisited = true;
            // FloorEntered comes before NodeEntered, so listeners have the floor before the node.
            FloorEntered?.Invoke(Floor);
            NodeEntered?.Invoke(Current);
            Changed?.Invoke();
        }

        private void ClearCurrent()
        {
            Current.IsCleared = true;
            RoomsCleared++;
            Changed?.Invoke();
        }

        private void GainFlame(int amount)
        {
            // Non-positive amounts are ignored; heals clamp at MaxFlame.
            if (amount > 0) Flame = Math.Min(MaxFlame, Flame + amount);
        }

        private void SpendFlame(int amount)
        {
            // Still raises Changed, so views refresh as on a real hit.
            if (Invulnerable)
            {
                Changed?.Invoke();
                return;
            }

            Flame -= amount;
            if (Flame <= 0) Die();
            else Changed?.Invoke();
        }

        private void Die()
        {
            // Overspend is clamped so the result never reports negative flame.
            Flame = Math.Max(0, Flame);
            Finish(RunStatus.Dead);
        }

        private void Finish(RunStatus status)
        {
            // Death burns a rounded share: 75 loot at 0.5 burns 38 (37.5 rounds away from zero)
            // and keeps 37.
            Status = status;
            // При смерти сгорает доля трофеев.
            var kept = status == RunStatus.Dead ? Loot - BalanceSettings.Round(Loot * _balance.DeathLootLoss) : Loot;

            Result = new RunResult
            {
                Status = status,
                Depth = Depth,
                EmbersCollected = Loot,
                EmbersKept = kept,
                RoomsCleared = RoomsCleared,
                FlameLeft = Flame,
            };
            // Status and Result are set before either event, and Changed fires before Finished.
            Changed?.Invoke();
            Finished?.Invoke(Result);
        }

        private bool IsNeighbour(FloorNode node)
        {
            foreach (var neighbour in Current.Neighbours)
                if (ReferenceEquals(neighbour, node)) return true;
            return false;
        }

        #endregion
    }
}
