using System;

namespace Core.Combat
{
    /// <summary>
    /// Instancja wroga w walce.
    /// /
    /// Instância de um inimigo em combate.
    /// </summary>
    public sealed class Enemy
    {
        private int _moveIndex;

        internal Enemy(EnemyDefinition definition, int slot)
        {
            Definition = definition;
            Slot = slot;
            // Every enemy starts each fight at full MaxHp.
            Hp = definition.MaxHp;
        }

        public EnemyDefinition Definition { get; }
        public int Slot { get; }
        public int Hp { get; private set; }
        public bool IsDead => Hp <= 0;

        /// <summary>
        /// Stun wyłącza ruch i trwa do początku następnej tury wroga.
        /// /
        /// Stun desativa o turno até o começo do próximo turno do inimigo.
        /// </summary>
        public bool IsStunned { get; internal set; }

        /// <summary>Aktualny intent. / Intent atual.</summary>
        public EnemyMove Intent => Definition.Pattern[IntentIndex];
        /// <summary>
        /// The pattern wraps around. With three moves, index 4 picks move 1. EnemyDefinition
        /// guarantees Count &gt; 0.
        /// </summary>
        public int IntentIndex => _moveIndex % Definition.Pattern.Count;

        /// <summary>
        /// Hp clamps at 0, so it never goes negative and overkill is not kept.
        /// </summary>
        internal void TakeDamage(int damage) => Hp = Math.Max(0, Hp - damage);
        internal void AdvancePattern() => _moveIndex++;
    }
}
