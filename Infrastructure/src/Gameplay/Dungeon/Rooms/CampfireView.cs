using Gameplay.Effects;
using UnityEngine;

namespace Gameplay.Dungeon.Rooms
{
    /// <summary>
    /// Campfire visuals: light level through FlickerLight2D plus an optional flames object.
    /// </summary>
    public class CampfireView : MonoBehaviour
    {
        [Tooltip("Свет костра (Light2D + FlickerLight2D)")]
        [SerializeField] private FlickerLight2D fireLight;
        [Tooltip("Огонь: спрайт или частицы. Включается, когда костёр разожгли (необязательно)")]
        [SerializeField] private GameObject flames;
        [Tooltip("Сила света, пока костёр не разожгли (тлеющие угли)")]
        [SerializeField, Range(0f, 1f)] private float smolderLevel = 0.15f;

        private void Awake()
        {
            // Fallbacks let a prefab work unwired: a child named "Fire", and any FlickerLight2D in
            // the children, inactive ones included.
            if (flames == null)
            {
                Transform fire = transform.Find("Fire");
                if (fire != null) flames = fire.gameObject;
            }
            if (fireLight == null) fireLight = GetComponentInChildren<FlickerLight2D>(true);
        }

        /// <summary>Костёр не разожжён: тлеющие угли, огонь не виден.</summary>
        public void Smolder() => Set(smolderLevel, false, true);

        /// <summary>Герой разжёг костёр: свет плавно нарастает до полной силы, огонь пляшет.</summary>
        public void Ignite() => Set(1f, true, false);

        /// <summary>Костёр уже горит: сразу полный свет и огонь.</summary>
        public void ShowLit() => Set(1f, true, true);

        /// <summary>Костёр потух: свет плавно гаснет, огня нет.</summary>
        public void Extinguish() => Set(0f, false, false);

        /// <summary>
        /// With instant false the light fades, but the flames are switched on or off at once in
        /// every case.
        /// </summary>
        private void Set(float level, bool lit, bool instant)
        {
            if (fireLight != null) fireLight.SetLevel(level, instant);
            if (flames != null) flames.SetActive(lit);
        }
    }
}
