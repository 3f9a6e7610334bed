/*
 * Stairs choice panel. Show stores two callbacks, fills an optional description from the run's
 * state and activates the panel. The deeper and return buttons hide the panel and then invoke the
 * stored callback, while the optional continue button only hides it. Listeners are wired once in
 * Awake and read the callback fields when clicked, so each Show replaces which actions the buttons
 * run.
 */
using Core.Dungeon;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Gameplay.Dungeon.UI
{
    public class StairsPanel : MonoBehaviour
    {
        [SerializeField] private Button deeperButton;
        [SerializeField] private Button returnButton;

        [Tooltip("«Продолжить исследовать текущий этаж» — закрывает окно, герой остаётся на лестнице (необязательно)")]
        [SerializeField] private Button continueButton;

        [Tooltip("Подробная подпись: глубже / возврат / исследовать дальше (необязательно)")]
        [FormerlySerializedAs("returnCostText"), SerializeField] private TMP_Text descriptionText;

        private System.Action _onDeeper;
        private System.Action _onReturn;

        /// <summary>
        /// Reflects only this object's own active flag, not whether its parents are active.
        /// </summary>
        public bool IsOpen => gameObject.activeSelf;

        private void Awake()
        {
            deeperButton.onClick.AddListener(() => Choose(_onDeeper));
            returnButton.onClick.AddListener(() => Choose(_onReturn));
            if (continueButton != null) continueButton.onClick.AddListener(Hide);
        }

        /// <summary>onDeeper / onReturn — вызываются при выборе, панель скрывается перед этим.</summary>
        public void Show(DungeonRun run, System.Action onDeeper, System.Action onReturn)
        {
            _onDeeper = onDeeper;
            _onReturn = onReturn;
            if (descriptionText != null) descriptionText.text = Describe(run);
            gameObject.SetActive(true);
        }

        public void Hide() => gameObject.SetActive(false);

        private void Choose(System.Action action)
        {
            // Hiding comes first, so a callback that calls Show again leaves the panel open.
            Hide();
            action?.Invoke();
        }

        private static string Describe(DungeonRun run)
        {
            string deeper = run.NextIsBoss
                ? "Ступени ведут в зал Гасильщика. Одолеешь его — и мир станет светлее."
                : "Лестница уходит глубже. Там темнее и злее, но и угли горят ярче.";
            // Return is described as affordable only when the flame is strictly greater than the
            // cost. With flame 20 and a cost of 20, the second text is shown.
            string back = run.Flame > run.ReturnCost
                ? "Можно вернуться к очагу: дорога заберёт немного огня, зато вся добыча дойдёт до деревни."
                : "Огня не хватит на дорогу домой: погаснешь в пути, и часть углей останется во тьме.";
            return $"{deeper}\n{back}\nИли задержись на этом этаже — по знакомым коридорам огонь не тратится.";
        }
    }
}
