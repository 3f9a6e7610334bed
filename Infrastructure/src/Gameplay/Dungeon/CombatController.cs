/*
 * Runs one turn-based fight in the scene. StartCombat builds a Core Combat from balance settings,
 * upgrade effects and enemy configs, binds each EnemyView to its model and shows the combat panel.
 * Player input from panel buttons, enemy cards and digit keys goes through Act or UseSkill into
 * the Combat. Combat events are forwarded to subscribers, turned into sounds and hero animations,
 * and collected into a log for the current action. After the hero's turn the buttons lock and a
 * coroutine runs the enemy turn after a delay; after a full turn the views refresh, and a finished
 * fight is torn down by Finish, which reports the outcome through the callback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core.Combat;
using Core.Dungeon;
using Gameplay.Dungeon.Characters;
using Gameplay.Dungeon.UI;
using Infrastructure.Configs;
using Infrastructure.Services.Audio;
using Infrastructure.Services.Narrator;
using Infrastructure.Services.Skills;
using Infrastructure.Services.Upgrades;
using UnityEngine;
using UnityEngine.InputSystem;
using Zenject;
using Debug = UnityEngine.Debug;

namespace Gameplay.Dungeon
{
    /// <summary>
    /// Адаптер между чистым боем (Core.Combat) и сценой.
    /// Собирает бой из данных, передаёт ввод игрока, показывает события.
    /// </summary>
    public class CombatController : MonoBehaviour
    {
        /// <summary>
        /// EnemyTurnAfterDelay waits this long before calling Combat.EnemyTurn; Min(0) keeps the
        /// inspector from setting a negative value.
        /// </summary>
        [Tooltip("Пауза между действием героя и ходом врагов, секунды")]
        [SerializeField, Min(0f)] private float enemyTurnDelay = 0.8f;

        /// <summary>
        /// Awake subscribes to this panel's events, so it must be assigned in the inspector before
        /// the object wakes.
        /// </summary>
        [SerializeField] private CombatView view;

        private BalanceConfig _balance;
        private IUpgradeService _upgrades;
        private ISkillService _skills;
        private ITutorialService _tutorial;
        private IAudioService _audio;
        /// <summary>
        /// Optional binding that may stay null, so every hero animation call goes through ?.
        /// </summary>
        private HeroView _hero;
        private GameConfig _game;

        /// <summary>
        /// Null before the first StartCombat and after Finish; IsActive and every input path depend
        /// on that.
        /// </summary>
        private Combat _combat;
        /// <summary>
        /// Index i here matches Combat.Enemies[i], as paired in the binding loop of StartCombat.
        /// </summary>
        private List<EnemyView> _enemyViews = new();
        private EnemyView _target;
        private System.Action<CombatOutcome> _onFinished;
        /// <summary>
        /// Handle of the pending delayed enemy turn, or null; Finish stops it if it is still
        /// waiting.
        /// </summary>
        private Coroutine _enemyTurn;
        /// <summary>
        /// Captured before the one-hit-kill test override, so the button label shows normal damage.
        /// </summary>
        private int _strikeDamage;   // для строки подсказки
        /// <summary>
        /// DefenseReduction as a whole percent, e.g. 0.35 becomes 35 and is shown as "−35% урона".
        /// </summary>
        private int _defensePercent;
        /// <summary>
        /// Cleared at the start of each hero action or skill, filled by OnCombatEvent through the
        /// hero and enemy turns, and shown joined with " · ".
        /// </summary>
        private readonly List<string> _log = new();

        /// <summary>Бой идёт прямо сейчас.</summary>
        public bool IsActive => _combat != null && !_combat.IsOver;

        /// <summary>События боя для внешних подписчиков.</summary>
        public event System.Action<CombatEvent> CombatEventHappened;

        /// <summary>Вью врага по модели из боя.</summary>
        public EnemyView ViewOf(Enemy enemy) =>
            enemy == null ? null : _enemyViews.FirstOrDefault(v => v.Model == enemy);

        /// <summary>
        /// Zenject fills the services here; HeroView is optional, so a missing binding leaves _hero
        /// null.
        /// </summary>
        [Inject]
        public void Construct(BalanceConfig balance, IUpgradeService upgrades, ISkillService skills,
            ITutorialService tutorial, IAudioService audio, GameConfig game,
            [InjectOptional] HeroView hero)
        {
            _game = game;
            _audio = audio;
            _hero = hero;
            _tutorial = tutorial;
            _balance = balance;
            _upgrades = upgrades;
            _skills = skills;
        }

        private void Awake()
        {
            // These handlers live for the whole component; between fights they do nothing because
            // Act, UseSkill and SelectTarget check IsActive or CanAct first. A card click arrives
            // as a model and is mapped back to its view through ViewOf.
            view.StrikeClicked += () => Act(HeroAction.Strike);
            view.DefendClicked += () => Act(HeroAction.Defend);
            view.SkillClicked += UseSkill;
            view.EnemyCardClicked += enemy => SelectTarget(ViewOf(enemy));
            view.Hide();
        }

        /// <summary>
        /// Запускает бой. onFinished вызывается, когда бой окончен —
        /// победа или поражение.
        /// </summary>
        public void StartCombat(DungeonRun run, IReadOnlyList<EnemyView> enemies,
            bool isBoss, System.Action<CombatOutcome> onFinished)
        {
            _onFinished = onFinished;
            _enemyViews = enemies.ToList();

            // Settings are built fresh for each fight and upgrade effects are applied onto them
            // before any value is read.
            var settings = _balance.ToCombatSettings();
            _upgrades.Effects.ApplyTo(settings);

            _strikeDamage = settings.StrikeDamage;
            _defensePercent = Mathf.RoundToInt(settings.DefenseReduction * 100f);

            // Applied after the label values were captured, so it changes only the fight, not the
            // shown numbers.
            if (_game.OneHitKill)
            {
                settings.StrikeDamage = 99999;
                settings.SkillDamageMultiplier = 1000f;
                Debug.LogWarning("[Тест] Огромный урон включён (GameConfig → One Hit Kill).");
            }

            // Set on every fight, so switching GodMode off in the config takes effect at the next
            // StartCombat.
            run.Invulnerable = _game.GodMode;

            _audio.PlayMusic(isBoss ? Music.BossFight : Music.Fight);

            // Each enemy config becomes a definition with the boss flag; the loop below pairs
            // Combat.Enemies[i] with _enemyViews[i], so it relies on Combat keeping the given
            // order.
            _combat = new Combat(run, _enemyViews.Select(v => v.Config.ToDefinition(isBoss)),
                settings, _skills.LoadoutDefinitions());
            _combat.AutoEnemyTurn = false; // врагов запускает вью с паузой — иначе не разобрать кто что делает
            // All three handlers are removed again in Finish.
            _combat.EventHappened += OnCombatEvent;
            _combat.TurnEnded += OnTurnEnded;
            _combat.HeroTurnEnded += OnHeroTurnEnded;

            for (var i = 0; i < _enemyViews.Count; i++)
            {
                var enemyView = _enemyViews[i];
                enemyView.BindCombat(_combat.Enemies[i], move => _combat.IncomingDamage(move.Value, false));
                // Removed in Finish; without that, views reused in a later fight would collect
                // repeated handlers.
                enemyView.Clicked += SelectTarget;
            }

            // Labels use the pre-override values, e.g. a strike damage of 12 shows "12 урона".
            view.Show(_combat.Skills, SkillName, SkillEffectText, $"{_strikeDamage} урона", $"−{_defensePercent}% урона",
                _combat.Enemies, enemy => ViewOf(enemy)?.Config, IntentName);
            // With no enemy views this passes null, which SelectTarget ignores, leaving no target.
            SelectTarget(_enemyViews.FirstOrDefault());
            HintIntents();
        }

        /// <summary>
        /// Asks the tutorial for the Charge or Steal tip for every living enemy with that intent;
        /// run at the start and after each turn that does not end the fight.
        /// </summary>
        private void HintIntents()
        {
            foreach (var enemy in _combat.AliveEnemies)
            {
                if (enemy.Intent.Type == EnemyMoveType.Charge)
                    _tutorial.Show(TutorialTip.FirstCharge);
                else if (enemy.Intent.Type == EnemyMoveType.Steal)
                    _tutorial.Show(TutorialTip.FirstSteal);
            }
        }

        /// <summary>
        /// Keys 1 and 2 map to strike and defend, keys 3 to 6 to skill slots 0 to 3; only the first
        /// pressed key in that order is handled each frame, and nothing happens without a keyboard.
        /// </summary>
        private void Update()
        {
            if (!IsActive) return;
            var keyboard = Keyboard.current;
            if (keyboard == null) return;

            if (keyboard.digit1Key.wasPressedThisFrame)
                Act(HeroAction.Strike);
            else if (keyboard.digit2Key.wasPressedThisFrame)
                Act(HeroAction.Defend);
            else if (keyboard.digit3Key.wasPressedThisFrame)
                UseSkillAt(0);
            else if (keyboard.digit4Key.wasPressedThisFrame)
                UseSkillAt(1);
            else if (keyboard.digit5Key.wasPressedThisFrame)
                UseSkillAt(2);
            else if (keyboard.digit6Key.wasPressedThisFrame)
                UseSkillAt(3);
        }

        /// <summary>
        /// Ignores null, unbound or dead enemies, so a dead enemy can never become the target; the
        /// highlight is set on the chosen view and cleared on all others.
        /// </summary>
        private void SelectTarget(EnemyView enemyView)
        {
            if (!IsActive || enemyView == null || enemyView.Model == null || enemyView.Model.IsDead) return;
            _target = enemyView;
            view.SetTarget(enemyView.Model);
            foreach (var one in _enemyViews)
                one.SetTargeted(one == _target);
        }

        private Enemy TargetModel => _target != null ? _target.Model : null;

        /// <summary>
        /// Герой может действовать, только пока бой идёт и не ждёт хода врагов.
        /// </summary>
        private bool CanAct => IsActive && !_combat.AwaitingEnemyTurn;

        /// <summary>
        /// Clears the log so the panel shows only events from this action onward. The target is
        /// passed only when the action needs one; if Combat.Act rejects the action, only the denied
        /// sound plays and the hero does not animate.
        /// </summary>
        private void Act(HeroAction action)
        {
            if (!CanAct) return;

            _log.Clear();
            if (_combat.Act(action, Combat.NeedsTarget(action) ? TargetModel : null))
            {
                _audio.Play(action == HeroAction.Strike ? Sfx.HeroStrike : Sfx.HeroDefend);
                if (action == HeroAction.Strike)
                    _hero?.PlayAttack();
                else
                    _hero?.PlayDefend();
            }
            else
            {
                _audio.Play(Sfx.Denied);
            }
        }

        /// <summary>
        /// Indexes past the loaded skills are ignored, e.g. key 6 with three skills does nothing.
        /// </summary>
        private void UseSkillAt(int index)
        {
            if (CanAct && index < _combat.Skills.Count)
                UseSkill(_combat.Skills[index]);
        }

        /// <summary>
        /// A slot that is not ready plays the denied sound and keeps the previous log. Sound and
        /// pose play before Combat.UseSkill is called, and its result is not checked.
        /// </summary>
        private void UseSkill(SkillSlot slot)
        {
            if (!CanAct) return;

            if (!slot.IsReady)
            {
                _audio.Play(Sfx.Denied);
                return;
            }

            _log.Clear();
            _audio.Play(slot.Definition.Id == SkillId.PowerStrike ? Sfx.HeroPowerStrike : Sfx.HeroSkill);
            // Counter shows the defend pose, Heal shows no hero animation, and every other effect
            // shows the attack pose.
            if (slot.Definition.Effect == SkillEffect.Counter)
                _hero?.PlayDefend();
            else if (slot.Definition.Effect != SkillEffect.Heal)
                _hero?.PlayAttack();
            _combat.UseSkill(slot, slot.Definition.NeedsTarget ? TargetModel : null);
        }

        /// <summary>
        /// Returns an empty string when the enemy has no view or its view has no config.
        /// </summary>
        private string IntentName(Enemy enemy)
        {
            var view = ViewOf(enemy);
            return view != null && view.Config != null ? view.Config.MoveName(enemy.IntentIndex) : "";
        }

        /// <summary>
        /// Damage comes from Combat.SkillDamage, so upgrades count. Only SingleTarget and
        /// AllEnemies append the heal part; e.g. Finisher with damage 30 and FinisherHpPercent 25
        /// gives "30, добить ≤25%", and unknown effects give "".
        /// </summary>
        private string SkillEffectText(SkillSlot slot)
        {
            var definition = slot.Definition;
            var damage = _combat.SkillDamage(definition);
            var heal = definition.Heal > 0 ? $", +{definition.Heal} пламени" : "";

            return definition.Effect switch
            {
                SkillEffect.SingleTarget => $"{damage} урона{heal}",
                SkillEffect.AllEnemies => $"{damage} всем{heal}",
                SkillEffect.Stun => $"{damage}, оглушение",
                SkillEffect.Counter => $"щит, {damage} в ответ",
                SkillEffect.Finisher => $"{damage}, добить ≤{definition.FinisherHpPercent}%",
                SkillEffect.Heal => $"+{definition.Heal} пламени",
                _ => ""
            };
        }

        /// <summary>
        /// Falls back to the enum name when the skill service has no info for the id.
        /// </summary>
        private string SkillName(SkillSlot slot) =>
            _skills.Info(slot.Definition.Id)?.DisplayName ?? slot.Definition.Id.ToString();

        /// <summary>
        /// Subscribers are notified first, then sound plays, then a log line is added; events with
        /// no enemy give a null name, and types not listed add no line. A SkillUsed line with no
        /// display name is null, which string.Join renders as empty.
        /// </summary>
        private void OnCombatEvent(CombatEvent e)
        {
            CombatEventHappened?.Invoke(e);
            PlaySound(e);

            var enemyName = e.Enemy?.Definition.Name;
            switch (e.Type)
            {
                case CombatEventType.HeroHit:
                    _log.Add($"«{enemyName}»: −{e.Amount} HP");
                    break;
                case CombatEventType.HeroDefended:
                    _log.Add($"Защита");
                    break;
                case CombatEventType.HeroHealed:
                    _log.Add($"+{e.Amount} пламени");
                    break;
                case CombatEventType.SkillUsed:
                    _log.Add(_skills.Info(e.Skill.Id)?.DisplayName);
                    break;
                case CombatEventType.EnemyStunned:
                    _log.Add($"«{enemyName}» оглушён");
                    break;
                case CombatEventType.EnemyKilled:
                    // E.g. Amount 5 and Embers 2 give "… повержен: +5 пламени, +2 углей"; with no
                    // embers only the defeat is shown.
                    _log.Add(e.Embers > 0
                        ? $"«{enemyName}» повержен: +{e.Amount} пламени, +{e.Embers} углей"
                        : $"«{enemyName}» повержен");
                    break;
                case CombatEventType.EnemyAttacked:
                    _log.Add($"«{enemyName}» бьёт: −{e.Amount} пламени");
                    break;
                case CombatEventType.EnemyCharged:
                    _log.Add($"«{enemyName}» заряжает удар");
                    break;
                case CombatEventType.EnemyStole:
                    _log.Add($"«{enemyName}» крадёт {e.Amount} пламени");
                    break;
                case CombatEventType.EnemySkipped:
                    _log.Add($"«{enemyName}» пропускает ход");
                    break;
                case CombatEventType.CounterHit:
                    _log.Add($"Контрудар по «{enemyName}»: −{e.Amount} HP");
                    break;
            }
        }

        private void OnHeroTurnEnded()
        {
            // Ход героя сыгран: перерисовка, кнопки блокируются до конца хода врагов.
            foreach (var enemyView in _enemyViews) enemyView.Refresh();
            view.RefreshEnemies();
            view.SetLog(string.Join(" · ", _log));
            view.SetInteractable(false);

            // The coroutine keeps this reference so it can later tell whether the same fight is
            // still running.
            var combat = _combat;
            _enemyTurn = StartCoroutine(EnemyTurnAfterDelay(combat));
        }

        private IEnumerator EnemyTurnAfterDelay(Combat combat)
        {
            yield return new WaitForSeconds(enemyTurnDelay);
            // Cleared before EnemyTurn, so a Finish triggered by this enemy turn does not stop the
            // coroutine that is calling it.
            _enemyTurn = null;
            // Бой мог закончиться за время паузы: новый ход врагов
            // в оконченный бой не запускаем.
            if (combat == _combat)
                combat.EnemyTurn();
        }

        /// <summary>
        /// Heavy or normal attack sound is chosen from the attacker's config for its current intent
        /// index; other event types make no sound here.
        /// </summary>
        private void PlaySound(CombatEvent e)
        {
            switch (e.Type)
            {
                case CombatEventType.EnemyAttacked:
                    var attacker = ViewOf(e.Enemy)?.Config;
                    var heavy = attacker != null && attacker.IsHeavyAttack(e.Enemy.IntentIndex);
                    _audio.Play(heavy ? Sfx.EnemyHeavyAttack : Sfx.EnemyAttack);
                    _audio.Play(Sfx.HeroDamaged);
                    _hero?.PlayHurt();
                    break;
                case CombatEventType.EnemyStole:
                    _audio.Play(Sfx.EnemySteal);
                    _hero?.PlayHurt();
                    break;
                case CombatEventType.EnemyCharged:
                    _audio.Play(Sfx.EnemyCharge);
                    break;
                case CombatEventType.EnemyKilled:
                    _audio.Play(Sfx.EnemyDeath);
                    break;
            }
        }

        /// <summary>
        /// Buttons come back only while the fight goes on. A missing or dead target is replaced by
        /// the first living enemy, then the fight either finishes or shows intent hints.
        /// </summary>
        private void OnTurnEnded()
        {
            foreach (var enemyView in _enemyViews) enemyView.Refresh();
            view.RefreshEnemies();
            view.SetLog(string.Join(" · ", _log));
            view.SetInteractable(!_combat.IsOver);

            if (_target == null || _target.Model.IsDead)
                SelectTarget(_enemyViews.FirstOrDefault(v => !v.Model.IsDead));

            if (_combat.IsOver)
                Finish();
            else
                HintIntents();
        }

        /// <summary>
        /// The outcome is read before _combat is cleared; all combat handlers are removed, a
        /// pending enemy turn is stopped and every highlight is cleared.
        /// </summary>
        private void Finish()
        {
            var outcome = _combat.Outcome;
            _combat.EventHappened -= OnCombatEvent;
            _combat.TurnEnded -= OnTurnEnded;
            _combat.HeroTurnEnded -= OnHeroTurnEnded;

            if (_enemyTurn != null)
            {
                StopCoroutine(_enemyTurn);
                _enemyTurn = null;
            }

            foreach (var enemyView in _enemyViews)
            {
                enemyView.Clicked -= SelectTarget;
                enemyView.SetTargeted(false);
            }

            // Makes IsActive false, so all input is ignored until the next StartCombat.
            _combat = null;
            _target = null;
            view.Hide();
            Debug.Log($"[Combat] Бой окончен: {outcome}. {string.Join(" · ", _log)}");
            // Invoked after all state is reset, so the callback can start a new fight right away.
            _onFinished?.Invoke(outcome);
        }
    }
}
