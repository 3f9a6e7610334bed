using Infrastructure.Services.Run;
using Infrastructure.Services.Upgrades;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Gameplay.Village
{
    /// <summary>
    /// Всплывающее окно деревни. Открыто оно, пока активен его объект.
    /// </summary>
    public class VillageWindow : MonoBehaviour
    {
        public bool IsOpen => gameObject.activeSelf;
        [Tooltip("Кнопка «Закрыть» (необязательно)")]
        [SerializeField] private Button closeButton;

        /// <summary>Открыто не больше одного окна сразу — открытие другого закрывает старое.</summary>
        private static VillageWindow _open;

        /// <summary>Открыто ли хоть одно окно деревни.</summary>
        public static bool AnyOpen => _open != null && _open.IsOpen;

        private void Awake()
        {
            if (closeButton != null)
                closeButton.onClick.AddListener(Close);
        }

        public void Open()
        {
            // The previous window is closed before this one is tracked, so at most one stays open.
            if (_open != null && _open != this) _open.Close();
            _open = this;
            gameObject.SetActive(true);
        }

        public void Close()
        {
            // Closing a window that is not tracked must not forget the one that is.
            if (_open == this) _open = null;
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // Keeps the static field from pointing at a destroyed window.
            if (_open == this) _open = null;
        }
    }
}
