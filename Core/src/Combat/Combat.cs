using System;
using System.Collections.Generic;
using System.Linq;
using Core.Dungeon;

namespace Core.Combat
{
    /// <summary>
    /// Runtime pojedynczej walki: wrogowie, turowa kolejność akcji i wynik.
    ///
    /// Runtime de um combate isolado: inimigos, resolução dos turnos e resultado.
    ///
    /// HP bohatera to paliwo — walka pali je dokładnie tak samo jak koszty skilli.
    /// Śmierć bohatera trafia w ten sam koniec sprintu co zwykła śmierć.
    ///
    /// A vida do herói é combustível — o combate gasta pelas mesmas regras dos custos de skill
    /// (CombatLoseFlame). A morte do herói atinge o mesmo fim de sprint de uma morte normal.
    /// </summary>
    public sealed class Combat
    {
        /// <summary>
        /// Spending and gaining flame goes through this run. A hero death is read back from its
        /// Status, not from a returned value.
        /// </summary>
        private readonly DungeonRun _run;
        private readonly CombatSettings _settings;
        private readonly List<Enemy> _enemies;
        private readonly List<SkillSlot> _skills;

        public int Turn { get; private set; } = 1;

        // Stan „czekam na wybór gracza" — dwufazowe tury wrogów.
        // Domyślnie wyłączony: testy i presety dostają wrogów od razu. UI (CombatController) to włącza.
        // Estado "aguardando a jogada do jogador" — turnos inimigos em duas fases. Default off:
        // testes e presets recebem os inimigos de imediato; a UI (CombatController) liga a espera.
        public bool AutoEnemyTurn { get; set; } = true;
        /// <summary>
        /// True between the hero's action and EnemyTurn(). Act and UseSkill refuse input while it
        /// is set.
        /// </summary>
        public bool AwaitingEnemyTurn { get; private set; }
        /// <summary>
        /// These hold the finished hero action's defence and counter damage until EnemyTurn()
        /// replays them for the enemies' moves.
        /// </summary>
        private bool _pendingDefending;
        private int _pendingCounter;

        // HeroTurnEnded dispara no fim do turno do herói, quando a lógica pausa e
        // espera o jogador — só a UI sabe dessa pausa (o TurnEnded cobre o fim do turno todo).
        public event Action<CombatEvent> EventHappened;
        public event Action TurnEnded;
        public event Action HeroTurnEnded;

        public Combat(
            DungeonRun run,
            IEnumerable<EnemyDefinition> enemies,
            CombatSettings settings,
            IEnumerable<SkillDefinition> loadout = null)
        {
            _run = run;
            _settings = settings;
            // Each enemy's Slot is its position in the given sequence. A null loadout means no
            // skills.
            _enemies = enemies.Select((definition, slot) => new Enemy(definition, slot)).ToList();
            _skills = (loadout ?? Enumerable.Empty<SkillDefinition>())
                .Select((definition, index) => new SkillSlot(definition, index)).ToList();

            // The check runs after both lists are built, so an empty enemy sequence still ends in
            // ArgumentException.
            if (_enemies.Count == 0)
                throw new ArgumentException("Бой без врагов.");
        }

        public IReadOnlyList<Enemy> Enemies => _enemies;
        /// <summary>
        /// This is a lazy filter, evaluated anew on each enumeration.
        /// </summary>
        public IEnumerable<Enemy> AliveEnemies => _enemies.Where(e => !e.IsDead);
        public IReadOnlyList<SkillSlot> Skills => _skills;

        public CombatOutcome Outcome { get; private set; }
        /// <summary>
        /// Outcome starts at InProgress because that is the enum's zero value. Win and
        /// CheckHeroDead are its only setters.
        /// </summary>
        public bool IsOver => Outcome != CombatOutcome.InProgress;

        // ---------------------------------------------------------------------
        // Akcje gracza / A jogada do jogador
        // ---------------------------------------------------------------------

        public static bool NeedsTarget(HeroAction action) => action == HeroAction.Strike;

        public int SkillDamage(SkillDefinition skill)
            => Floor(skill.Damage * _settings.SkillDamageMultiplier);

        /// <summary>Atak bazowy albo obrona. True = akcja wykonana.</summary>
        public bool Act(HeroAction action, Enemy target = null)
        {
            // A refused action returns false and changes nothing. Any action other than Strike
            // counts as Defend and needs no target.
            if (IsOver || AwaitingEnemyTurn || (NeedsTarget(action) && !IsValidTarget(target)))
                return false;

            if (action == HeroAction.Strike)
            {
                Hit(target, _settings.StrikeDamage);
                return FinishTurn(defending: false, counterDamage: 0);
            }

            Raise(new CombatEvent(CombatEventType.HeroDefended, null, 0, 0, null));
            return FinishTurn(defending: true, counterDamage: 0);
        }

        /// <summary>Użycie skilla. True = akcja wykonana.</summary>
        public bool UseSkill(SkillSlot slot, Enemy target = null)
        {
            if (IsOver || AwaitingEnemyTurn || slot == null || !_skills.Contains(slot) || !slot.IsReady)
                return false;

            var skill = slot.Definition;
            if (skill.NeedsTarget && !IsValidTarget(target))
                return false;

            // The cost is paid before any effect. If it kills the hero, the call still returns
            // true with Outcome HeroDied, and no cooldown, effect or heal follows.
            _run.CombatLoseFlame(skill.FlameCost);
            if (CheckHeroDead())
                return true;

            // Cooldown only ticks down at the end of the enemies' turn. A cooldown of 2 is 1 on
            // the next hero turn and 0 (ready) on the one after, so it blocks one turn; 0 or 1
            // blocks none.
            slot.CooldownLeft = skill.Cooldown;
            slot.UsedThisCombat = true;
            Raise(new CombatEvent(CombatEventType.SkillUsed, null, 0, 0, skill));

            bool defending = false;
            int counterDamage = 0;

            switch (skill.Effect)
            {
                case SkillEffect.SingleTarget:
                    Hit(target, SkillDamage(skill));
                    break;

                case SkillEffect.AllEnemies:
                    foreach (var enemy in AliveEnemies.ToList())
                        Hit(enemy, SkillDamage(skill));
                    break;

                case SkillEffect.Stun:
                    // Stun needs a target, so target is non-null here. A hit that kills the enemy
                    // skips the stun.
                    Hit(target, SkillDamage(skill));
                    if (!target.IsDead)
                    {
                        target.IsStunned = true;
                        Raise(new CombatEvent(CombatEventType.EnemyStunned, target, 0, 0, null));
                    }
                    break;

                case SkillEffect.Counter:
                    // Counter deals nothing now. Its damage rides along with the defence into the
                    // enemies' turn.
                    defending = true;
                    counterDamage = SkillDamage(skill);
                    Raise(new CombatEvent(CombatEventType.HeroDefended, null, 0, 0, null));
                    break;

                case SkillEffect.Finisher:
                    // At or under the threshold the hit equals the remaining Hp, an exact kill
                    // whatever the skill damage. For example, MaxHp 50 at 30% gives a threshold of
                    // 15.
                    Hit(target, target.Hp <= skill.FinisherThresholdFor(target.Definition.MaxHp)
                        ? target.Hp : SkillDamage(skill));
                    break;

                case SkillEffect.Heal:
                    // Opisywane przez skill.Heal poniżej.
                    break;
            }

            // Any skill with Heal above zero heals after its effect, so FlameBite both hits and
            // heals. This runs even when the hit has already won the fight.
            if (skill.Heal > 0)
            {
                _run.CombatGainFlame(skill.Heal);
                Raise(new CombatEvent(CombatEventType.HeroHealed, null, skill.Heal, 0, null));
            }

            return FinishTurn(defending, counterDamage);
        }

        /// <summary>
        /// Koniec tury gracza: wygrana, albo pauza na wybór kontynuacji — albo,
        /// przy AutoEnemyTurn, ruch wrogów zaraz (testy i presety).
        /// </summary>
        private bool FinishTurn(bool defending, int counterDamage)
        {
            // Victory is checked before the pause, so a winning action never waits for
            // EnemyTurn().
            if (!AliveEnemies.Any()) return Win();
            if (!AutoEnemyTurn)
            {
                _pendingDefending = defending;
                _pendingCounter = counterDamage;
                AwaitingEnemyTurn = true;
                HeroTurnEnded?.Invoke();
                return true;
            }
            return EnemiesAct(defending, counterDamage);
        }

        /// <summary>Ruch wrogów (ciąg dalszy po pauzie). True = ruch wykonany.</summary>
        public bool EnemyTurn()
        {
            // Only a paused turn can be resumed; otherwise this returns false.
            if (IsOver || !AwaitingEnemyTurn) return false;
            AwaitingEnemyTurn = false;
            return EnemiesAct(_pendingDefending, _pendingCounter);
        }

        // ---------------------------------------------------------------------
        // Ruch wrogów / O turno dos inimigos
        // ---------------------------------------------------------------------

        private bool EnemiesAct(bool heroDefending, int counterDamage)
        {
            // This snapshots the enemies alive at the start of the turn. A stunned enemy neither
            // acts nor takes counter damage.
            foreach (var enemy in AliveEnemies.ToList())
            {
                if (enemy.IsStunned)
                {
                    // Stun psuje intent i jest zużywany. / Stun perde o intent e é consumido.
                    Raise(new CombatEvent(CombatEventType.EnemySkipped, enemy, 0, 0, null));
                    continue;
                }

                EnemyActs(enemy, heroDefending);
                // Death is checked after each enemy. Returning here leaves cooldowns, stuns,
                // patterns and Turn untouched.
                if (CheckHeroDead())
                    return true;

                // Intent is read before AdvancePattern, so this is the move just made. Counter
                // answers only Attack moves, and only if the hero survived the blow. Each attacker
                // takes the full counter damage.
                if (counterDamage > 0 && enemy.Intent.Type == EnemyMoveType.Attack)
                {
                    enemy.TakeDamage(counterDamage);
                    Raise(new CombatEvent(CombatEventType.CounterHit, enemy, counterDamage, 0, null));
                    if (enemy.IsDead) Reward(enemy);
                }
            }

            foreach (var slot in _skills)
                if (slot.CooldownLeft > 0) slot.CooldownLeft--;

            // Stuns clear for everyone. Every survivor advances its pattern, stunned ones
            // included, so a stunned enemy's move is lost rather than delayed.
            foreach (var enemy in _enemies)
            {
                enemy.IsStunned = false;
                if (!enemy.IsDead) enemy.AdvancePattern();
            }

            // Counter damage can kill the last enemy, so victory is checked again.
            if (!AliveEnemies.Any()) return Win();

            // Turn counts only the turns the fight survives.
            Turn++;
            TurnEnded?.Invoke();
            return true;
        }

        private void EnemyActs(Enemy enemy, bool heroDefending)
        {
            var move = enemy.Intent;
            switch (move.Type)
            {
                case EnemyMoveType.Attack:
                {
                    int damage = IncomingDamage(move.Value, heroDefending);
                    _run.CombatLoseFlame(damage);
                    Raise(new CombatEvent(CombatEventType.EnemyAttacked, enemy, damage, 0, null));
                    break;
                }

                case EnemyMoveType.Charge:
                    Raise(new CombatEvent(CombatEventType.EnemyCharged, enemy, 0, 0, null));
                    break;

                case EnemyMoveType.Steal:
                    // Steal drains its value directly, ignoring defence and the low-flame bonus.
                    _run.CombatLoseFlame(move.Value);
                    Raise(new CombatEvent(CombatEventType.EnemyStole, enemy, move.Value, 0, null));
                    break;
            }
        }

        /// <summary>Obrażenia wrogów wchodzące w bohatera (niski Ogień + obrona).</summary>
        public int IncomingDamage(int baseDamage, bool defending)
        {
            double damage = baseDamage;
            // The bonus applies first, then defence. Base 10 on low flame while defending gives 10
            // × 1.25 × 0.5 = 6.25, floored to 6.
            if (_run.IsLowFlame) damage *= 1f + _settings.LowFlameEnemyBonus;

            if (defending) damage *= 1f - _settings.DefenseReduction;
            return Floor(damage);
        }

        // ---------------------------------------------------------------------
        // Obrażenia i nagrody / Dano e recompensas
        // ---------------------------------------------------------------------

        private void Hit(Enemy target, int damage)
        {
            // Hits on dead enemies do nothing, so a kill's reward is paid only once.
            if (target.IsDead) return;
            target.TakeDamage(damage);
            Raise(new CombatEvent(CombatEventType.HeroHit, target, damage, 0, null));
            if (target.IsDead) Reward(target);
        }

        private void Reward(Enemy enemy)
        {
            var def = enemy.Definition;
            // Bossowi nie przybywa Węgla.
            int coals = def.IsBoss ? 0 : def.EmberReward;

            // The flame reward is still paid for a boss.
            _run.CombatGainKill(def.FlameReward, coals);
            Raise(new CombatEvent(CombatEventType.EnemyKilled, enemy, def.FlameReward, coals, null));
        }

        private bool Win()
        {
            Outcome = CombatOutcome.Victory;
            // TurnEnded fires here too, so it marks the end of the fight as well as the end of a
            // turn.
            TurnEnded?.Invoke();
            return true;
        }

        private bool CheckHeroDead()
        {
            if (_run.Status != RunStatus.Dead) return false;
            Outcome = CombatOutcome.HeroDied;
            TurnEnded?.Invoke();
            return true;
        }

        /// <summary>
        /// The target must be alive and belong to this fight. An enemy from another Combat is
        /// refused.
        /// </summary>
        private bool IsValidTarget(Enemy target)
            => target != null && !target.IsDead && _enemies.Contains(target);

        /// <summary>
        /// This floors and never rounds, so 6.25 becomes 6. The tiny margin keeps a double that
        /// lands a hair under a whole number from losing one.
        /// </summary>
        private static int Floor(double value) => (int)Math.Floor(value + 1e-9);

        private void Raise(CombatEvent e) => EventHappened?.Invoke(e);
    }

    /// <summary>
    /// Ustawienia walki. Końcowe wartości pochodzą z balansu.
    /// /
    /// Settings do combate — valores finais vêm do balanceamento.
    /// </summary>
    public sealed class CombatSettings
    {
        /// <summary>
        /// Bazowy atak.
        /// Ataque base.
        /// </summary>
        public int StrikeDamage = 10;

        /// <summary>Obrona: o tyle procent mniej obrażeń wchodzi. Domyślnie: 50%.</summary>
        public float DefenseReduction = 0.50f;

        /// <summary>Niski Ogień wzmacnia wrogów. Domyślnie: +25%.</summary>
        public float LowFlameEnemyBonus = 0.25f;

        /// <summary>Skalowanie skillowych obrażeń.</summary>
        public float SkillDamageMultiplier = 1f;
    }
}
