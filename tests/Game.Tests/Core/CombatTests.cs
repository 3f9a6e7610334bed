/*
 * Exercises the turn-based Combat against a DungeonRun whose Flame serves as the hero's health:
 * enemy attacks, steals and skill costs come out of run.Flame, and each hero action is followed by
 * the enemies' moves unless AutoEnemyTurn is switched off. Tests build fights through the helpers
 * below, subscribe to EventHappened to check the order of events, and read Hp, Turn, Outcome and
 * run state after each step. Expected numbers assume a run at 100 flame unless CoreTestRuns.New is
 * given another value.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Combat;
using Core.Dungeon;
using Xunit;

namespace Game.Tests.Core
{
    public class CombatTests
    {
        /// <summary>
        /// With no pattern given, the enemy repeats a single 10-damage attack.
        /// </summary>
        private static EnemyDefinition Enemy(int hp = 50, params EnemyMove[] pattern)
            => new EnemyDefinition("Тень", hp, 4, 6, pattern.Length == 0 ? new[] { EnemyMove.Attack(10) } : pattern);

        /// <summary>
        /// Single throws unless the design document lists exactly one skill with the id.
        /// </summary>
        private static SkillDefinition Skill(SkillId id) => SkillDefinition.DesignDocument().Single(s => s.Id == id);

        /// <summary>
        /// The tests index combat.Skills in the order the ids are passed here.
        /// </summary>
        private static Combat Fight(DungeonRun run, EnemyDefinition[] enemies, params SkillId[] skills)
            => new Combat(run, enemies, new CombatSettings(), skills.Select(Skill));

        [Fact]
        public void StrikeHitsTargetThenEnemyAttacksAndDefendHalvesIt()
        {
            var run = CoreTestRuns.New();
            var combat = Fight(run, new[] { Enemy() });
            var enemy = combat.Enemies[0];
            var events = new List<CombatEventType>();
            combat.EventHappened += e => events.Add(e.Type);

            // Strike deals 10 (50 to 40) and the enemy's 10-damage answer takes flame to 90; after
            // Defend the same attack costs only 5, and the two hero actions move Turn from 1 to 3.
            Assert.True(combat.Act(HeroAction.Strike, enemy));
            Assert.Equal(40, enemy.Hp);
            Assert.Equal(90, run.Flame);
            Assert.True(combat.Act(HeroAction.Defend));
            Assert.Equal(85, run.Flame);
            Assert.Equal(new[] { CombatEventType.HeroHit, CombatEventType.EnemyAttacked, CombatEventType.HeroDefended, CombatEventType.EnemyAttacked }, events);
            Assert.Equal(3, combat.Turn);
        }

        [Fact]
        public void RefusedTargetsChangeNothing()
        {
            var run = CoreTestRuns.New();
            var combat = Fight(run, new[] { Enemy() }, SkillId.PowerStrike);
            var stranger = Fight(run, new[] { Enemy() }).Enemies[0];

            // A missing target, an enemy from another fight and a targeted skill used without a
            // target are all refused; flame stays 100 and Turn stays 1, so a refusal passes no
            // enemy turn.
            Assert.False(combat.Act(HeroAction.Strike));
            Assert.False(combat.Act(HeroAction.Strike, stranger));
            Assert.False(combat.UseSkill(combat.Skills[0]));
            Assert.Equal(100, run.Flame);
            Assert.Equal(1, combat.Turn);
        }

        [Fact]
        public void SkillsActByEffectAndPayTheirCost()
        {
            var run = CoreTestRuns.New();
            var combat = Fight(run, new[] { Enemy(60), Enemy(60, EnemyMove.Charge()) }, SkillId.PowerStrike, SkillId.Flash, SkillId.Stun, SkillId.FlameBite);
            var (first, second) = (combat.Enemies[0], combat.Enemies[1]);

            // PowerStrike takes the first enemy from 60 to 35 and flame from 100 to 82.
            combat.UseSkill(combat.Skills[0], first);
            Assert.Equal(35, first.Hp);
            Assert.Equal(82, run.Flame);

            // Flash hits every enemy for 14: 35 to 21 and 60 to 46.
            combat.UseSkill(combat.Skills[1]);
            Assert.Equal(new[] { 21, 46 }, combat.Enemies.Select(e => e.Hp));
            Assert.Equal(62, run.Flame);

            var events = new List<CombatEventType>();
            combat.EventHappened += e => events.Add(e.Type);
            // Stun deals 8 and makes its target skip; no EnemyAttacked event appears because the
            // second enemy only charges.
            combat.UseSkill(combat.Skills[2], first);
            Assert.Equal(13, first.Hp);
            Assert.Contains(CombatEventType.EnemySkipped, events);
            Assert.DoesNotContain(CombatEventType.EnemyAttacked, events);
            Assert.Equal(53, run.Flame);

            // FlameBite deals 15, taking the second enemy from 46 to 31, while flame falls from 53
            // to 45.
            combat.UseSkill(combat.Skills[3], second);
            Assert.Equal(31, second.Hp);
            Assert.Equal(45, run.Flame);
        }

        [Fact]
        public void CounterAnswersAttackersAndFinisherKillsUnderThreshold()
        {
            var run = CoreTestRuns.New();
            var combat = Fight(run, new[] { Enemy(50), Enemy(50, EnemyMove.Steal(4)) }, SkillId.Counter, SkillId.Finisher);

            // Counter hits back the attacking first enemy for 12 (50 to 38) but spares the one
            // that steals; the expected flame is spelled out as 100 - 5 - 5 - 4, the 4 being the
            // Steal(4).
            combat.UseSkill(combat.Skills[0]);
            Assert.Equal(38, combat.Enemies[0].Hp);
            Assert.Equal(50, combat.Enemies[1].Hp);
            Assert.Equal(100 - 5 - 5 - 4, run.Flame);

            // Finisher deals only 10 to an enemy at 38; once two 10-point strikes leave it at 8,
            // Finisher kills it outright.
            combat.UseSkill(combat.Skills[1], combat.Enemies[0]);
            Assert.Equal(28, combat.Enemies[0].Hp);
            combat.Act(HeroAction.Strike, combat.Enemies[0]);
            combat.Act(HeroAction.Strike, combat.Enemies[0]);
            Assert.Equal(8, combat.Enemies[0].Hp);
            combat.UseSkill(combat.Skills[1], combat.Enemies[0]);
            Assert.True(combat.Enemies[0].IsDead);
        }

        [Fact]
        public void CooldownBlocksAndOncePerFightSkillsStaySpent()
        {
            var run = CoreTestRuns.New();
            var combat = Fight(run, new[] { Enemy(500, EnemyMove.Charge()) }, SkillId.Flash, SkillId.Kindle);
            var flash = combat.Skills[0];

            // Flash is refused while cooling down and is ready again after one Defend turn.
            Assert.True(combat.UseSkill(flash));
            Assert.False(flash.IsReady);
            Assert.False(combat.UseSkill(flash));
            combat.Act(HeroAction.Defend);
            Assert.True(flash.IsReady);

            // Flame is back at 100 after Kindle, and a second Kindle is refused even after a turn
            // has passed.
            Assert.True(combat.UseSkill(combat.Skills[1]));
            Assert.Equal(100, run.Flame);
            combat.Act(HeroAction.Defend);
            Assert.False(combat.UseSkill(combat.Skills[1]));
        }

        [Fact]
        public void PausedEnemyTurnChargesStealsAndAttacksWithLowFlameBonus()
        {
            var run = CoreTestRuns.New(flame: 100);
            var combat = Fight(run, new[] { Enemy(500, EnemyMove.Charge(), EnemyMove.Steal(60), EnemyMove.Attack(10)) });
            // With AutoEnemyTurn off, a hero action only sets AwaitingEnemyTurn; further hero
            // actions are refused until EnemyTurn runs, and a second EnemyTurn in a row is refused
            // too.
            combat.AutoEnemyTurn = false;
            var events = new List<CombatEventType>();
            combat.EventHappened += e => events.Add(e.Type);

            combat.Act(HeroAction.Defend);
            Assert.True(combat.AwaitingEnemyTurn);
            Assert.False(combat.Act(HeroAction.Defend));
            Assert.True(combat.EnemyTurn());
            Assert.False(combat.EnemyTurn());
            Assert.Contains(CombatEventType.EnemyCharged, events);

            // Defend leaves the 60-point steal whole (100 to 40), which does not yet count as low
            // flame; the next 10-damage attack takes flame to 30.
            combat.Act(HeroAction.Defend);
            combat.EnemyTurn();
            Assert.Equal(40, run.Flame);
            Assert.False(run.IsLowFlame);
            combat.Act(HeroAction.Strike, combat.Enemies[0]);
            combat.EnemyTurn();
            Assert.Equal(30, run.Flame);

            // A 75-point steal leaves 25, which counts as low flame; incoming 10 damage then
            // becomes 12, or 6 when defended.
            run = CoreTestRuns.New(flame: 100);
            Fight(run, new[] { Enemy(500, EnemyMove.Steal(75)) }).Act(HeroAction.Defend);
            Assert.True(run.IsLowFlame);
            var low = Fight(run, new[] { Enemy() });
            Assert.Equal(12, low.IncomingDamage(10, false));
            Assert.Equal(6, low.IncomingDamage(10, true));
        }

        [Fact]
        public void KillingAllWinsAndPaysRewardsButBossGivesNoEmbers()
        {
            var run = CoreTestRuns.New();
            var combat = Fight(run, new[] { Enemy(20) });
            // The first strike leaves the enemy at 10 and its attack takes flame to 90; the
            // killing strike ends the fight at flame 94 and loot 6, matching the 4 and 6 the
            // helper passes.
            combat.Act(HeroAction.Strike, combat.Enemies[0]);
            Assert.Equal(CombatOutcome.InProgress, combat.Outcome);
            combat.Act(HeroAction.Strike, combat.Enemies[0]);
            Assert.Equal(CombatOutcome.Victory, combat.Outcome);
            Assert.Equal(94, run.Flame);
            Assert.Equal(6, run.Loot);

            // One 10-point strike kills the boss, yet loot stays at 6, and once the fight is over
            // Act returns false.
            var boss = new Combat(run, new[] { new EnemyDefinition("Король", 10, 4, 50, new[] { EnemyMove.Attack(1) }, isBoss: true) }, new CombatSettings());
            boss.Act(HeroAction.Strike, boss.Enemies[0]);
            Assert.Equal(6, run.Loot);
            Assert.False(boss.Act(HeroAction.Defend));
        }

        [Fact]
        public void HeroDeathEndsFightAndRun()
        {
            var run = CoreTestRuns.New(flame: 15);
            var combat = Fight(run, new[] { Enemy(100, EnemyMove.Attack(20)) }, SkillId.Sacrifice);
            // At 15 flame the enemy's 20-damage answer kills the hero; Act still returns true
            // because the strike itself was accepted, and the run is marked Dead.
            Assert.True(combat.Act(HeroAction.Strike, combat.Enemies[0]));
            Assert.Equal(CombatOutcome.HeroDied, combat.Outcome);
            Assert.Equal(RunStatus.Dead, run.Status);

            // Sacrifice is accepted with only 10 flame but kills the hero, and the enemy stays at
            // its full 50.
            var broke = Fight(CoreTestRuns.New(flame: 10), new[] { Enemy() }, SkillId.Sacrifice);
            Assert.True(broke.UseSkill(broke.Skills[0], broke.Enemies[0]));
            Assert.Equal(CombatOutcome.HeroDied, broke.Outcome);
            Assert.Equal(50, broke.Enemies[0].Hp);
        }
    }
}
