/*
 * Offers a rest choice and reports the answer through callbacks. Show stores both callbacks,
 * enables Rest only when the player can afford it, and writes the hint. Either button hides the
 * panel and then runs the stored callback. The listeners are added once in Awake and read the
 * fields at click time, so the callbacks from each Show take effect without any re-wiring.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay.Dungeon.UI
{
    /// <summary>
    ///     Привал: разжечь костёр и нарастить пламя за угли или пройти мимо. При выборе закрывается и вызывает
    ///     onRest или onSkip.
    /// </summary>
    public class RestPanel : MonoBehaviour
    {
        [SerializeField] private Button restButton;
        [SerializeField] private Button skipButton;

        [Tooltip("Подсказка: сколько даёт и сколько стоит (необязательно)")]
        [SerializeField] private TMP_Text infoText;

        private Action _onRest;
        private Action _onSkip;

        /// <summary>
        /// activeSelf ignores the parents, so this stays true even when an ancestor is inactive.
        /// </summary>
        public bool IsOpen => gameObject.activeSelf;

        private void Awake()
        {
            restButton.onClick.AddListener(() => Choose(_onRest));
            skipButton.onClick.AddListener(() => Choose(_onSkip));
        }

        public void Show(int heal, int cost, bool canRest, Action onRest, Action onSkip)
        {
            _onRest = onRest;
            _onSkip = onSkip;
            // Only Rest is gated; Skip stays clickable.
            restButton.interactable = canRest;
            if (infoText != null)
            {
                infoText.text = canRest
                    ? $"Разжечь костёр: +{heal} пламени за {cost} углей"
                    : $"Разжечь костёр: +{heal} пламени за {cost} углей — углей не хватает";
            }
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void Choose(Action action)
        {
            // Hiding before the callback lets that callback call Show again and reopen the panel
            // with new values.
            Hide();
            action?.Invoke();
        }
    }
}
