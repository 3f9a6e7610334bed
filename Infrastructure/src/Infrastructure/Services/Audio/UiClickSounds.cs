/*
 * On each frame with a left mouse press, raycasts the UI under the pointer through the current
 * EventSystem. It then plays a click or denied sound for the button hit, unless that button
 * carries OwnClickSound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Infrastructure.Services.Audio
{
    // Глобальные клики по кнопкам: у неактивной звучит «отказ», у активной — тихий щелчок.
    // Кнопки с собственными звуками это исключают через OwnClickSound
    public class UiClickSounds : MonoBehaviour
    {
        private IAudioService _audio;
        private readonly List<RaycastResult> _hits = new();
        private PointerEventData _pointer;

        public void Init(IAudioService audio)
        {
            _audio = audio;
        }

        private void Update()
        {
            Mouse mouse = Mouse.current;
            if (_audio == null || mouse == null || !mouse.leftButton.wasPressedThisFrame)
                return;

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
                return;

            // The pointer data is reused between clicks and rebuilt when missing or no longer tied
            // to an input module.
            if (_pointer == null || _pointer.currentInputModule == null)
                _pointer = new PointerEventData(eventSystem);

            _pointer.position = mouse.position.ReadValue();
            // The hit list is reused. RaycastAll sorts its results, so the first entry is the
            // topmost UI element.
            _hits.Clear();
            eventSystem.RaycastAll(_pointer, _hits);
            if (_hits.Count == 0)
                return;

            // A click on a child such as a label resolves to its parent Selectable; toggles,
            // sliders and other non-button selectables are ignored.
            Selectable selectable = _hits[0].gameObject.GetComponentInParent<Selectable>();
            if (selectable == null || selectable is not UnityEngine.UI.Button)
                return;

            OwnClickSound own = selectable.GetComponent<OwnClickSound>();

            if (!selectable.IsInteractable())
            {
                // A marked button silences the denied sound only when its PlayDenied is false.
                if (own == null || own.PlayDenied)
                    _audio.Play(Sfx.Denied);
            }
            else if (own == null)
            {
                _audio.Play(Sfx.ButtonClick);
            }
        }
    }
}
