/*
 * Marks a button that plays its own click sound so that UiClickSounds skips its normal click.
 */
using UnityEngine;

namespace Infrastructure.Services.Audio
{
    // Компонент на кнопке, которая озвучивает клик сама — UiClickSounds не дублирует
    [DisallowMultipleComponent]
    public class OwnClickSound : MonoBehaviour
    {
        public bool PlayDenied = true;

        /// <summary>
        /// Adds the marker once, and later calls only update PlayDenied; a null button is ignored.
        /// </summary>
        public static void Mark(Component button, bool playDenied = true)
        {
            if (button == null)
                return;

            OwnClickSound sound = button.GetComponent<OwnClickSound>();
            if (sound == null)
                sound = button.gameObject.AddComponent<OwnClickSound>();

            sound.PlayDenied = playDenied;
        }
    }
}
