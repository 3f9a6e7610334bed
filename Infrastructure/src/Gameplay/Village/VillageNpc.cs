/*
 * Handles pointer input on a village resident. Hovering shows optional label and highlight
 * objects. A click plays a click sound, then either toggles the assigned window or, when there is
 * none, sends a speech line with the current income filled in to the narrator along with an
 * optional voice clip. The hover objects are turned off in Awake, on click and on disable, so they
 * are only on while the pointer is over the resident.
 */
using Infrastructure.Services.Audio;
using Infrastructure.Services.Income;
using Infrastructure.Services.Narrator;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Gameplay.Village
{
    /// <summary>
    /// Житель деревни. По клику открывает или закрывает своё окно, а если окна
    /// нет — говорит свою реплику голосом.
    /// При наведении включаются надпись и подсветка над жителем.
    /// </summary>
    public class VillageNpc : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("По клику")]
        [Tooltip("Окно, которое открывает житель (VillageWindow). Пусто — житель просто говорит реплику")]
        [SerializeField] private VillageWindow window;
        [Tooltip("Реплика по клику. {income} заменяется на доход деревни в минуту")]
        [TextArea]
        [SerializeField] private string speech;
        [Tooltip("Озвучка реплики (необязательно)")]
        [SerializeField] private AudioClip speechVoice;

        [Header("Наведение")]
        [Tooltip("Надпись над жителем: включается при наведении (необязательно)")]
        [SerializeField] private GameObject hoverLabel;
        [Tooltip("Подсветка при наведении: например, светлая обводка (необязательно)")]
        [SerializeField] private GameObject hoverHighlight;

        private INarrator _narrator;
        private IIdleIncomeService _income;
        private IAudioService _audio;

        [Inject]
        public void Construct(INarrator narrator, IIdleIncomeService income, IAudioService audio)
        {
            _narrator = narrator;
            _income = income;
            _audio = audio;
        }

        /// <summary>
        /// Чтобы клики и наведение доходили до коллайдера жителя, на главной
        /// камере нужен Physics2DRaycaster — добавляем его, если его нет.
        /// </summary>
        private void Awake()
        {
            if (hoverLabel) hoverLabel.SetActive(false);
            if (hoverHighlight) hoverHighlight.SetActive(false);
            // Without a Collider2D the main camera is left alone; the hover objects above are
            // still hidden either way.
            if (GetComponent<Collider2D>() == null) return;
            Camera camera = Camera.main;
            if (camera != null && camera.GetComponent<Physics2DRaycaster>() == null)
                camera.gameObject.AddComponent<Physics2DRaycaster>();
        }

        public void OnPointerEnter(PointerEventData eventData) => SetHover(true);
        public void OnPointerExit(PointerEventData eventData) => SetHover(false);

        public void OnPointerClick(PointerEventData eventData)
        {
            // Hover is cleared before branching, so the label and highlight are off whether a
            // window toggles or a line is spoken.
            SetHover(false);
            _audio?.Play(Sfx.ButtonClick);

            if (window != null)
            {
                // The open state comes from the window's active flag, and opening it closes any
                // other open village window. The return after this means a resident with a window
                // never speaks its line.
                if (window.IsOpen) window.Close();
                else window.Open();
                return;
            }

            if (!string.IsNullOrWhiteSpace(speech) && _narrator != null)
            {
                // Income is formatted with "0.#": 12.5 per minute gives "12.5" and 12.0 gives
                // "12". Every occurrence of the placeholder is replaced.
                string line = speech.Replace("{income}", _income.EmbersPerMinute.ToString("0.#"));
                _narrator.SayText(line, speechVoice);
            }
        }

        /// <summary>
        /// A disabled object gets no pointer-exit event, so hover is cleared here to stop it
        /// staying lit after re-enabling.
        /// </summary>
        private void OnDisable() => SetHover(false);

        private void SetHover(bool on)
        {
            if (hoverLabel) hoverLabel.SetActive(on);
            if (hoverHighlight) hoverHighlight.SetActive(on);
        }
    }
}
