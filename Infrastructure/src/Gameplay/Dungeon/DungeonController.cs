/*
 * Runs one dungeon run inside the scene. Start reuses the run service's current run or starts a
 * new one, subscribes to the run's floor, node, change and finish events, and then calls the floor
 * and node handlers once itself, so the first room is set up the same way as later ones. Map
 * clicks and stair descents hand the run's move to the screen fader as a callback. OnNodeEntered
 * spawns the room and branches by room type into chest, rest, stairs, trap or combat handling.
 * IsBusy gates both map input and node moves. When the run finishes, panels close and the state
 * machine enters the village unless it is paused.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core.Dungeon;
using Gameplay.Dungeon.Characters;
using Gameplay.Dungeon.Map;
using Gameplay.Dungeon.Rooms;
using Gameplay.Dungeon.UI;
using Gameplay.Effects;
using Infrastructure.Configs;
using Infrastructure.Services.Audio;
using Infrastructure.Services.Fade;
using Infrastructure.Services.Narrator;
using Infrastructure.Services.Run;
using Infrastructure.StateMachine;
using Infrastructure.StateMachine.States;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Gameplay.Dungeon
{
    /// <summary>
    /// The dungeon run scene: shows the map, drives the state machine over nodes,
    /// runs combat, hands control to the rest panel, and ends the run.
    /// Uses the live run or starts a new one.
    /// </summary>
    public class DungeonController : MonoBehaviour
    {
        [SerializeField] private RunHud hud;
        [SerializeField] private FloorMapView map;
        [SerializeField] private StairsPanel stairsPanel;
        [SerializeField] private RestPanel restPanel;
        [SerializeField] private CombatController combat;
        /// <summary>
        /// Read by TakeChestEmbers, which waits this long before resolving the room; _openingChest
        /// keeps IsBusy true for the whole wait.
        /// </summary>
        [Tooltip("Пауза между кликом по сундуку и надписью «+N углей», секунды")]
        [SerializeField, Min(0f)] private float chestDelay = 0.5f;
        /// <summary>
        /// Optional; Start turns off its raycast target so the text does not catch pointer clicks
        /// meant for the map or the world.
        /// </summary>
        [Tooltip("Строка подсказки: что произошло и что делать (необязательно)")]
        [SerializeField] private TMP_Text hintText;

        private IRunService _runs;
        private RoomSpawner _spawner;
        private GameStateMachine _stateMachine;
        private FloorGenerator _generator;
        private BalanceConfig _balance;
        private INarrator _narrator;
        private ITutorialService _tutorial;
        private IScreenFader _fader;
        private IAudioService _audio;
        private DungeonRun _run;
        /// <summary>
        /// The chest whose Clicked event is currently subscribed through BindChest; null when the
        /// room has no unopened chest.
        /// </summary>
        private ChestView _chest;
        private bool _openingChest;
        /// <summary>
        /// Stays false during the node entry that Start replays itself, so that entry does not
        /// complete the room tutorial tips.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Nodes where the player accepted a rest. A cleared rest room shows a lit fire only if its
        /// node is in this set. The set lives in this component, so it starts empty whenever the
        /// controller is created.
        /// </summary>
        private readonly HashSet<FloorNode> _litFires = new();
        private CombatEffects _effects;
        /// <summary>
        /// Latch for the low-flame line: set once the line is spoken, cleared only after
        /// LowFlameRearmed becomes true.
        /// </summary>
        private bool _wasLowFlame;

        [Tooltip("Фраза о низком пламени повторится, только если пламя сначала поднимется " +
                 "выше порога на эту долю от стартового")]
        [SerializeField, Range(0f, 0.5f)] private float lowFlameRearmMargin = 0.1f;
        /// <summary>
        /// Set while an OpenChestAfterFade coroutine waits, so repeated clicks during a fade start
        /// only one waiter.
        /// </summary>
        private bool _chestClickQueued;

        [Inject]
        public void Construct(
            IRunService runs,
            RoomSpawner spawner,
            GameStateMachine stateMachine,
            FloorGenerator generator,
            BalanceConfig balance,
            INarrator narrator,
            ITutorialService tutorial,
            IScreenFader fader,
            IAudioService audio)
        {
            _audio = audio;
            _runs = runs;
            _spawner = spawner;
            _stateMachine = stateMachine;
            _generator = generator;
            _balance = balance;
            _narrator = narrator;
            _tutorial = tutorial;
            _fader = fader;
        }

        /// <summary>
        /// Any of these blocks node moves and map interaction. Together they cover a finished run,
        /// a running fade, a fight, the open rest panel and the chest delay.
        /// </summary>
        private bool IsBusy => _run.IsFinished || _fader.IsBusy || combat.IsActive ||
                               restPanel.IsOpen || _openingChest;

        private void Start()
        {
            stairsPanel.Hide();
            restPanel.Hide();
            EnsureWorldClicks();
            if (hintText != null) hintText.raycastTarget = false;

            // Continues a run already held by the service, for example when the scene is loaded
            // again mid-run.
            _run = _runs.Current ?? _runs.StartRun();
            _run.FloorEntered += OnFloorEntered;
            _run.NodeEntered += OnNodeEntered;
            _run.Changed += CheckLowFlame;
            _run.Finished += OnFinished;

            if (hud != null) hud.Bind(_run, _generator.BossDepth);
            if (map != null) map.NodeClicked += OnMapNodeClicked;

            // Starting the latch from the rearm test means a scene entered with the flame already
            // below threshold plus margin stays silent until the flame first climbs back above
            // that level.
            _wasLowFlame = !LowFlameRearmed();   // не играть фразу, если пришёл с уже низким пламенем
            _audio.PlayMusic(Music.Dungeon);
            _audio.SetAmbienceOnly(new[] { Ambience.HeartFlame, Ambience.Dungeon });
            _audio.SetAmbience(Ambience.LowFlame, _run.IsLowFlame);

            // Only a run at depth 1, standing on the entrance with nothing cleared, counts as
            // fresh. Re-entering the scene mid-run does not repeat the opening line.
            if (_run.Depth == 1 && _run.Current == _run.Floor.Entrance && _run.RoomsCleared == 0)
                _narrator.Say(NarratorEvent.RunStart);
            _tutorial.Show(TutorialTip.MapIntro);
            _tutorial.Show(TutorialTip.FlameBar);

            // The events are subscribed after the run is already on its floor and node, so both
            // handlers are called by hand. _started is set afterwards, which keeps this first
            // entry from completing tips.
            OnFloorEntered(_run.Floor);
            OnNodeEntered(_run.Current);
            _started = true;
        }

        /// <summary>
        /// Clicking enemies and the chest uses Unity's world (Physics 2D) event channel,
        /// which needs a Physics2DRaycaster on the main camera. Added on the fly so the
        /// run scene stays self-contained.
        /// </summary>
        private static void EnsureWorldClicks()
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                Debug.LogWarning("[Dungeon] Нет камеры с тегом MainCamera — клики по врагам и сундуку не будут работать.");
                return;
            }

            // Checked first so repeated scene loads do not stack several raycasters on the same
            // camera.
            if (cam.GetComponent<Physics2DRaycaster>() == null)
                cam.gameObject.AddComponent<Physics2DRaycaster>();
        }

        private void OnDestroy()
        {
            // _run is null if Start never ran, and then there is nothing to unsubscribe.
            if (_run == null) return;
            _run.FloorEntered -= OnFloorEntered;
            _run.NodeEntered -= OnNodeEntered;
            _run.Changed -= CheckLowFlame;
            _run.Finished -= OnFinished;
        }

        private void Update()
        {
            // The map is hidden while a fight is on and ignores clicks while anything is busy.
            if (map != null)
            {
                // Done every frame, so the map follows combat and busy state without explicit show
                // and hide calls.
                map.SetVisible(!combat.IsActive);
                map.SetInteractable(!IsBusy);
            }
        }

        private void OnMapNodeClicked(FloorNode target)
        {
            // Only a real neighbour of the current node is a valid move. Clicks on the current
            // node or on distant nodes are ignored.
            if (IsBusy || target == _run.Current ||
                !_run.Current.Neighbours.Contains(target))
                return;

            stairsPanel.Hide();
            _audio.PlayExclusive(Sfx.CorridorSteps);
            // The move runs as the fader's callback. While the fader is busy, IsBusy rejects
            // further clicks.
            _fader.Transition(() => _run.MoveTo(target));
        }

        private void Descend()
        {
            _audio.PlayExclusive(Sfx.StairsSteps);
            // Passed to the stairs panel in OpenStairs as the descend action.
            _fader.Transition(() => _run.Descend());
        }

        private void OnFloorEntered(Floor floor)
        {
            if (map != null) map.Show(_run);
            // Depth 1 is covered by the run-start line in Start.
            if (floor.Depth > 1) _narrator.SayOnce(NarratorEvent.NewDepth);
        }

        private void OnNodeEntered(FloorNode node)
        {
            // Moving to any node after startup closes the room tips still showing from the
            // previous room.
            if (_started)
                foreach (TutorialTip tip in RoomTips) _tutorial.Complete(tip, true);

            _spawner.Show(_run.Floor, node);
            if (map != null) map.Refresh();
            // Drops the previous room's chest subscription before a new room can bind its own
            // chest.
            BindChest(null);

            switch (node.Type)
            {
                case RoomType.Entrance:
                    SetHint($"Глубина {_run.Depth}.");
                    break;
                case RoomType.Stairs:
                    _tutorial.Show(TutorialTip.FirstStairs);
                    OpenStairs();
                    break;
                case RoomType.Rest:
                    // A cleared rest room only restores its campfire look. An uncleared one
                    // smoulders and opens the rest panel.
                    if (node.IsCleared)
                    {
                        // A fire lit here earlier stays lit when coming back.
                        if (_litFires.Contains(node)) Campfire()?.ShowLit();
                        else Campfire()?.Extinguish();
                        SetHint("");
                    }
                    else
                    {
                        _tutorial.Show(TutorialTip.FirstRest);
                        Campfire()?.Smolder();
                        OpenRest();
                    }
                    break;
                case RoomType.Chest:
                    if (!node.IsCleared) _tutorial.Show(TutorialTip.FirstChest);
                    SetupChest(node);
                    break;
                case RoomType.Fight:
                case RoomType.Boss:
                    if (node.IsCleared) SetHint("");
                    else StartFight();
                    break;
                case RoomType.Trap:
                    if (node.IsCleared)
                    {
                        SetHint("");
                        break;
                    }
                    _tutorial.Show(TutorialTip.FirstTrap);
                    // The trap waits in a coroutine until the fade ends before it deals damage.
                    StartCoroutine(SpringTrap(node));
                    break;
                default:
                    SetHint("");
                    break;
            }
        }

        private void CheckLowFlame()
        {
            // Finishing the run also raises Changed, and the low-flame ambience and line must not
            // play after the end.
            if (_run.IsFinished) return;

            _audio.SetAmbience(Ambience.LowFlame, _run.IsLowFlame);

            // Speaks only on the transition into low flame; staying low or dipping again before
            // rearming says nothing.
            if (_run.IsLowFlame && !_wasLowFlame)
            {
                _narrator.Say(NarratorEvent.LowFlame);
                _wasLowFlame = true;
            }
            else if (_wasLowFlame && LowFlameRearmed())
            {
                // With a start flame of 100, a threshold of 0.25 and a margin of 0.1, the line is
                // rearmed once the flame is back at 35 or more.
                _wasLowFlame = false;           // поднялось заметно выше порога — можно сказать снова
            }
        }

        /// <summary>
        /// True once the flame is above the low-flame threshold by the rearm margin
        /// (both as fractions of the starting flame).
        /// </summary>
        private bool LowFlameRearmed() =>
            _run.Flame >= _run.StartFlame * (_balance.LowFlameThreshold + lowFlameRearmMargin);

        private void OnFinished(RunResult result)
        {
            stairsPanel.Hide();
            restPanel.Hide();
            BindChest(null);
            _audio.SetAmbience(Ambience.LowFlame, false);
            if (result.Status == RunStatus.Dead) _audio.Play(Sfx.HeroDied);
            else if (result.Status == RunStatus.Victory) _audio.Play(Sfx.BossDefeated);

            Debug.Log($"[Dungeon] Забег окончен: {result.Status}, глубина {result.Depth}, " +
                      $"углей добыто {result.EmbersCollected}, донесено {result.EmbersKept}.");

            // While paused, the state machine is left alone and the village is not entered.
            if (_stateMachine.IsIn<PauseState>()) return;
            _stateMachine.Enter<VillageState>();
        }

        private void SetupChest(FloorNode node)
        {
            // Inactive children are searched too, so a chest hidden in the prefab is still found.
            ChestView chest = _spawner.Current != null
                ? _spawner.Current.GetComponentInChildren<ChestView>(true)
                : null;

            if (chest == null)
            {
                Debug.LogWarning("[Dungeon] В префабе сундука нет ChestView — сундук открыт автоматически.");
                // Without a view, the room resolves at once so the player is not stuck in an
                // unopenable chest room.
                if (!node.IsCleared) OpenChest();
                return;
            }

            // Uncleared chests are bound for clicks; cleared ones are only shown opened.
            chest.SetOpened(node.IsCleared);
            if (!node.IsCleared) BindChest(chest);
        }

        private void BindChest(ChestView chest)
        {
            // Unsubscribing before replacing keeps at most one chest wired to OpenChest.
            if (_chest != null) _chest.Clicked -= OpenChest;
            _chest = chest;
            if (_chest != null) _chest.Clicked += OpenChest;
        }

        private void OpenChest()
        {
            // Rejects repeat clicks during the delay, chests in already resolved rooms and stale
            // clicks after leaving the chest room.
            if (_openingChest || !_run.CurrentNeedsResolving || _run.Current.Type != RoomType.Chest)
                return;

            // A click during a fade is not dropped: a waiter retries after the fade, as long as
            // the player is still on the same node.
            if (_fader.IsBusy)
            {
                if (!_chestClickQueued) StartCoroutine(OpenChestAfterFade(_run.Current));
                return;
            }

            ChestView chest = _chest;
            // The chest is unbound before it opens, so further clicks on it reach nothing.
            BindChest(null);
            _audio.Play(Sfx.ChestOpen);
            if (chest != null) chest.SetOpened(true);
            StartCoroutine(TakeChestEmbers(chest));
        }

        private IEnumerator OpenChestAfterFade(FloorNode node)
        {
            _chestClickQueued = true;
            while (_fader.IsBusy) yield return null;
            _chestClickQueued = false;
            // The run may have ended or moved during the fade, so the node is checked again before
            // opening.
            if (!_run.IsFinished && _run.Current == node) OpenChest();
        }

        private IEnumerator TakeChestEmbers(ChestView chest)
        {
            _openingChest = true;
            FloorNode node = _run.Current;

            yield return new WaitForSeconds(chestDelay);

            _openingChest = false;
            // The flag is cleared before these checks so that an early exit cannot leave IsBusy
            // stuck true.
            if (_run.IsFinished || _run.Current != node) yield break;

            // The gain is taken from the loot before and after ResolveRoom; for example, loot 12
            // before and 17 after shows +5.
            int before = _run.Loot;
            _run.ResolveRoom();
            int gained = _run.Loot - before;
            if (chest != null) Effects()?.ShowEmbers(chest.transform.position, gained);
            SetHint($"Сундук: +{gained} углей.");
        }

        private void OpenStairs()
        {
            SetHint("");
            // The first callback descends through the fader. The second plays the steps and
            // returns to the hearth with no fade.
            stairsPanel.Show(_run, Descend, () =>
            {
                _audio.PlayExclusive(Sfx.StairsSteps);
                _run.ReturnToHearth();
            });
        }

        private void OpenRest()
        {
            SetHint("");
            _audio.PlayMusic(Music.Rest);
            // Accepting lights the fire, records the node in _litFires, rests, and returns to
            // dungeon music. Declining puts the fire out and skips the rest.
            restPanel.Show(_run.RestHeal, _run.RestCost, _run.CanRest, () =>
                {
                    _audio.Play(Sfx.RestFire);
                    _litFires.Add(_run.Current);
                    Campfire()?.Ignite();
                    _run.Rest();
                    _audio.PlayMusic(Music.Dungeon);
                    SetHint($"Костёр разожжён: +{_run.RestHeal} пламени.");
                },
                () =>
                {
                    Campfire()?.Extinguish();
                    _run.SkipRest();
                    _audio.PlayMusic(Music.Dungeon);
                });
        }

        private IEnumerator SpringTrap(FloorNode node)
        {
            while (_fader.IsBusy) yield return null;
            // Bails out if the run ended, the player left, or the room was resolved during the
            // fade.
            if (_run.IsFinished || _run.Current != node || !_run.CurrentNeedsResolving) yield break;

            _audio.Play(Sfx.EnemyAttack);
            Effects()?.ShowHeroFlameLoss(_balance.TrapDamage);
            _run.ResolveRoom();
            // A trap that ends the run leaves the hint alone, since OnFinished takes over.
            if (!_run.IsFinished) SetHint($"Ловушка: −{_balance.TrapDamage} пламени.");
        }

        /// <summary>
        /// A failed lookup leaves the cache null, so the search is repeated on the next call.
        /// </summary>
        private CombatEffects Effects() =>
            _effects != null ? _effects : _effects = FindAnyObjectByType<CombatEffects>(FindObjectsInactive.Include);

        /// <summary>
        /// The campfire sits inside the room prefab.
        /// </summary>
        private CampfireView Campfire()
        {
            // Returns null when no room is spawned, which callers handle with the null-conditional
            // operator.
            if (_spawner.Current == null) return null;

            CampfireView fire = _spawner.Current.GetComponentInChildren<CampfireView>(true);
            if (fire != null) return fire;

            // fallback: a "place" transform with a "Fire" child gets a CampfireView added.
            foreach (Transform t in _spawner.Current.GetComponentsInChildren<Transform>(true))
                if (t.name.Equals("place", System.StringComparison.OrdinalIgnoreCase) && t.Find("Fire") != null)
                    return t.gameObject.AddComponent<CampfireView>();

            return null;
        }

        private void StartFight()
        {
            // A second start while a fight is running is ignored.
            if (combat.IsActive) return;

            IReadOnlyList<EnemyView> enemies = _spawner.CurrentEnemies;
            // Returns without starting combat when no enemies were spawned.
            if (enemies.Count == 0)
            {
                Debug.LogError("[Dungeon] В боевой комнате нет врагов — проверь EncounterTable и Enemy Spawns.");
                return;
            }

            SetHint("");
            if (enemies.Count > 1) _tutorial.Show(TutorialTip.FirstFight);
            _tutorial.Show(TutorialTip.FightActions);
            combat.StartCombat(
                _run,
                enemies,
                _run.Current.Type == RoomType.Boss,
                OnCombatFinished);
        }

        private void OnCombatFinished(Core.Combat.CombatOutcome outcome)
        {
            // These tips close whatever the outcome. Only a victory goes on to the music change
            // and the run update.
            _tutorial.Complete(TutorialTip.FirstFight, true);
            _tutorial.Complete(TutorialTip.FightActions, true);
            _tutorial.Complete(TutorialTip.FirstCharge, true);
            if (outcome != Core.Combat.CombatOutcome.Victory) return;
            _audio.PlayMusic(Music.Dungeon);

            // Boss rooms end with WinBoss, all other fight rooms with WinFight.
            if (_run.Current.Type == RoomType.Boss) _run.WinBoss();
            else _run.WinFight(0, 0);
        }

        private void SetHint(string hint)
        {
            if (hintText != null) hintText.text = hint;
            // Empty hints clear the text but are not logged.
            if (!string.IsNullOrEmpty(hint)) Debug.Log("[Dungeon] " + hint);
        }

        /// <summary>Room tips completed once the player moves to another node.</summary>
        private static readonly TutorialTip[] RoomTips =
        {
            TutorialTip.MapIntro, TutorialTip.FirstChest, TutorialTip.FirstTrap,
            TutorialTip.FirstRest, TutorialTip.FirstStairs,
        };
    }
}
