/*
 * Shows the epilogue panel only when progress reports the boss defeated and the epilogue not yet
 * seen, and hides it otherwise. Closing through the button marks it seen, so later ShowIfDue calls
 * keep it hidden. Construct must run before ShowIfDue, which uses the progress service and
 * narrator without null checks.
 */
using Infrastructure.Services.Narrator;
using Infrastructure.Services.Progress;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace Gameplay.Village
{
    /// <summary>
    /// Одноразовый эпилог: показывается в деревне после первой победы над боссом.
    ///
    /// Пока панель видна, рассказчик молчит; при показе вызывается onShown
    /// (огни в окнах, разгорающийся очаг, музыка).
    /// </summary>
    public class EpiloguePanel : MonoBehaviour
    {
        [SerializeField] private Button closeButton;

        [Tooltip("Что включить при показе эпилога: огни в окнах, разгорающийся очаг, музыку")]
        [SerializeField] private UnityEvent onShown;

        private IProgressService _progress;
        private INarrator _narrator;

        [Inject]
        public void Construct(IProgressService progress, INarrator narrator)
        {
            _progress = progress;
            _narrator = narrator;
        }

        /// <summary>
        /// The null checks cover OnEnable or OnDisable running before Construct has set the
        /// narrator. The panel itself is the mute key, so unmuting under the same key ends this
        /// panel's silence.
        /// </summary>
        private void OnEnable() => _narrator?.Mute(this);
        private void OnDisable() => _narrator?.Unmute(this);

        public void ShowIfDue()
        {
            if (!_progress.BossDefeated || _progress.EpilogueSeen)
            {
                gameObject.SetActive(false);
                return;
            }

            // Removing the listener first stops repeated ShowIfDue calls from stacking duplicate
            // Close handlers.
            closeButton.onClick.RemoveListener(Close);
            closeButton.onClick.AddListener(Close);
            gameObject.SetActive(true);
            _narrator.Mute(this);
            onShown?.Invoke();
        }

        private void Close()
        {
            _progress.MarkEpilogueSeen();
            gameObject.SetActive(false);
        }
    }
}
