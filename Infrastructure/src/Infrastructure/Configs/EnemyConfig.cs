/*
 * A ScriptableObject describing one enemy: name, prefab, HP, rewards and a move pattern that
 * repeats in a loop. The text helpers turn the pattern into UI strings. MoveName and MoveEffect
 * take the index modulo the pattern length, so a running turn counter maps onto a move.
 * MovesDescription and MoveLines list each distinct move only once. IsHeavyAttack classifies
 * attacks for presentation, and ToDefinition converts the asset into the Core EnemyDefinition used
 * at runtime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Combat;
using Gameplay.Dungeon.Characters;
using UnityEngine;

namespace Infrastructure.Configs
{
    /// <summary>
    /// Враг: параметры, паттерн ходов по кругу и внешний вид. Новый враг — новый
    /// ассет, новой логики не нужно.
    /// </summary>
    [CreateAssetMenu(fileName = "Enemy", menuName = "Configs/Enemy")]
    public class EnemyConfig : ScriptableObject
    {
        public string DisplayName = "Тень";

        [Tooltip("Префаб с компонентом EnemyView на корне")]
        public EnemyView Prefab;

        [Serializable]
        public class Move
        {
            [Tooltip("Attack — удар (урон), Charge — заряжает удар, Steal — кража пламени")]
            public EnemyMoveType Type;

            [Tooltip("Название хода: «Слабый удар», «Кража огня». На карточке и в «След. ход — …»")]
            public string Name;

            [Tooltip("Необязательно. Пусто — пишется само: «наносит 4 ед. урона», «крадёт 3 ед. пламени»")]
            [TextArea]
            public string Description;

            [Tooltip("Урон удара или сколько пламени украсть; для Charge не используется")]
            [Min(0)]
            public int Value = 7;
        }

        [Header("Параметры")]
        [Min(1)] public int MaxHp = 20;

        [Tooltip("Ходы по кругу")]
        public List<Move> Pattern = new List<Move> { new Move() };

        [Header("Награда за убийство")]
        [Min(0)] public int FlameReward = 6;

        [Tooltip("У босса не используется: его награда — 60 углей × множитель глубины из BalanceConfig")]
        [Min(0)] public int EmberReward = 5;

        /// <summary>Ходы паттерна без повторов, по строчке «название — действие»</summary>
        public string MovesDescription()
        {
            var lines = new List<string>();
            var done = new HashSet<string>();
            for (int i = 0; i < Pattern.Count; i++)
            {
                // Moves are de-duplicated by their full text. Example: the pattern Attack 7,
                // Charge, Attack 7 yields two lines.
                string line = $"{MoveName(i)} — {MoveEffect(i)}";
                if (done.Add(line)) lines.Add(line);
            }

            return string.Join("\n", lines);
        }

        /// <summary>
        /// Ход отдельной строчкой: название, потеря пламени и пояснение.
        /// </summary>
        public readonly struct MoveLine
        {
            /// <summary>
            /// An immutable value type with no parameterless setup, so every line is fully built
            /// through this constructor.
            /// </summary>
            public MoveLine(string name, int flameLoss, string note)
            {
                Name = name;
                FlameLoss = flameLoss;
                Note = note;
            }

            public string Name { get; }
            public int FlameLoss { get; }
            public string Note { get; }
        }

        public List<MoveLine> MoveLines()
        {
            var lines = new List<MoveLine>();
            var done = new HashSet<string>();
            for (int i = 0; i < Pattern.Count; i++)
            {
                Move move = Pattern[i];
                string name = MoveName(i);
                MoveLine line;
                // A written description takes priority and sets FlameLoss to 0, even for an Attack
                // or Steal move that has a Value.
                if (!string.IsNullOrWhiteSpace(move.Description))
                    line = new MoveLine(name, 0, move.Description.Trim());
                else if (move.Type == EnemyMoveType.Attack || move.Type == EnemyMoveType.Steal)
                    line = new MoveLine(name, move.Value, null);
                else
                    line = new MoveLine(name, 0, "готовит удар");

                // The key joins all three fields, and a null Note becomes an empty segment. Lines
                // that differ only in Note therefore stay separate.
                if (done.Add($"{line.Name}|{line.FlameLoss}|{line.Note}")) lines.Add(line);
            }

            return lines;
        }

        /// <summary>Как пишется ход. Название, если задано, иначе само: «Удар 7», «Кража 3»</summary>
        public string MoveName(int index)
        {
            // Guards against an empty pattern before the modulo. For example, index 5 on a 3-move
            // pattern reads move 2.
            if (Pattern.Count == 0) return "";
            Move move = Pattern[index % Pattern.Count];
            if (!string.IsNullOrWhiteSpace(move.Name)) return move.Name.Trim();
            return move.Type switch
            {
                EnemyMoveType.Attack => $"Удар {move.Value}",
                EnemyMoveType.Steal => $"Кража {move.Value}",
                EnemyMoveType.Charge => "Заряд",
                _ => move.Type.ToString()
            };
        }

        /// <summary>
        /// Что делает ход: описание из инспектора, если есть, иначе текст по типу;
        /// заряд называет урон следующего удара.
        /// </summary>
        public string MoveEffect(int index)
        {
            Move move = Pattern[index % Pattern.Count];
            if (!string.IsNullOrWhiteSpace(move.Description)) return move.Description.Trim();
            switch (move.Type)
            {
                case EnemyMoveType.Attack:
                    return $"наносит {move.Value} ед. урона";
                case EnemyMoveType.Steal:
                    return $"крадёт {move.Value} ед. пламени";
                case EnemyMoveType.Charge:
                {
                    // Example: for the pattern Charge, Attack 12, index 0 yields "готовит удар на
                    // 12 ед. урона". If the pattern has no Attack, a generic text is used.
                    Move next = NextAttack(index);
                    return next == null ? "заряжает удар" : $"готовит удар на {next.Value} ед. урона";
                }
                default:
                    return "";
            }
        }

        /// <summary>Тяжёлый удар: после заряжки или сильнейший удар в паттерне</summary>
        public bool IsHeavyAttack(int index)
        {
            if (Pattern.Count == 0) return false;
            Move move = Pattern[index % Pattern.Count];
            if (move.Type != EnemyMoveType.Attack) return false;

            // The previous move wraps around, so index 0 checks the last move in the pattern.
            Move prev = Pattern[(index - 1 + Pattern.Count) % Pattern.Count];
            if (Pattern.Count > 1 && prev.Type == EnemyMoveType.Charge) return true;

            // A strongest attack only counts as heavy when the attack values differ. Attack 4,
            // Attack 4 has no heavy attack, while in Attack 4, Attack 9 the 9 is heavy.
            var attacks = Pattern.Where(m => m.Type == EnemyMoveType.Attack).Select(m => m.Value).ToList();
            return attacks.Distinct().Count() > 1 && move.Value == attacks.Max();
        }

        private Move NextAttack(int index)
        {
            // The search runs through Count steps forward with wrap-around. The last step lands
            // back on the starting index itself.
            for (int step = 1; step <= Pattern.Count; step++)
            {
                Move move = Pattern[(index + step) % Pattern.Count];
                if (move.Type == EnemyMoveType.Attack) return move;
            }

            return null;
        }

        /// <summary>
        /// Each move is copied into a new EnemyMove, and isBoss comes from the caller rather than
        /// from the asset.
        /// </summary>
        public EnemyDefinition ToDefinition(bool isBoss)
        {
            return new EnemyDefinition(
                DisplayName, MaxHp, FlameReward, EmberReward,
                Pattern.Select(m => new EnemyMove(m.Type, m.Value)).ToList(),
                isBoss);
        }
    }
}
