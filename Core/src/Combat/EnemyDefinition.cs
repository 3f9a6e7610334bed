using System;
using System.Collections.Generic;

namespace Core.Combat
{
    /// <summary>Typ ruchu z cyklicznego patternu wroga. / Tipo de jogada do padrão cíclico do inimigo.</summary>
    public enum EnemyMoveType
    {
        /// <summary>Atak. Value = bazowe obrażenia. / Ataque. Value = dano base.</summary>
        Attack,

        /// <summary>Ładowanie. / Carregar.</summary>
        Charge,

        /// <summary>Kradzież Ognia. Value = ilość. / Roubo de Fogo. Value = quantidade.</summary>
        Steal
    }

    /// <summary>Pojedynczy wskaźnik intencji wroga. / Único indicador de intenção do inimigo.</summary>
    public readonly struct EnemyMove
    {
        public EnemyMove(EnemyMoveType type, int value)
        {
            Type = type;
            Value = value;
        }

        public EnemyMoveType Type { get; }
        public int Value { get; }

        public static EnemyMove Attack(int damage) => new EnemyMove(EnemyMoveType.Attack, damage);
        /// <summary>
        /// Charge carries value 0. Combat only raises an event for it.
        /// </summary>
        public static EnemyMove Charge() => new EnemyMove(EnemyMoveType.Charge, 0);
        public static EnemyMove Steal(int flame) => new EnemyMove(EnemyMoveType.Steal, flame);
    }

    /// <summary>
    /// Definicja wroga (ujednolicony zestaw).
    ///
    /// Definição de um inimigo (conjunto unificado).
    ///
    /// Pattern jest cykliczny — ruchy powtarzają się w kółko.
    ///
    /// Pattern é cíclico — as jogadas se repetem.
    /// </summary>
    public sealed class EnemyDefinition
    {
        public EnemyDefinition(
            string name,
            int maxHp,
            int flameReward,
            int emberReward,
            IReadOnlyList<EnemyMove> pattern,
            bool isBoss = false)
        {
            // These checks keep IntentIndex from ever taking a modulo by zero. Rewards are not
            // validated.
            if (maxHp <= 0)
                throw new ArgumentException(name + ": HP должно быть больше 0.");
            if (pattern == null || pattern.Count == 0)
                throw new ArgumentException(name + ": пустой паттерн ходов.");

            Name = name;
            MaxHp = maxHp;
            FlameReward = flameReward;
            EmberReward = emberReward;
            // The list is kept as given, not copied, so later changes to it show up in the
            // pattern.
            Pattern = pattern;
            IsBoss = isBoss;
        }

        public string Name { get; }
        public int MaxHp { get; }
        public int FlameReward { get; }
        public int EmberReward { get; }
        public IReadOnlyList<EnemyMove> Pattern { get; }
        public bool IsBoss { get; }
    }
}
