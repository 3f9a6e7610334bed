/*
 * Shows a clickable chest sprite that switches between a closed and an opened sprite, with an
 * optional glow that changes level when the chest opens. Awake caches the renderer, uses the
 * sprite already on it as the closed sprite if none is assigned, and fits an optional
 * BoxCollider2D to that sprite. Clicks raise Clicked only while the chest is not opened.
 */
using System;
using Gameplay.Effects;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Gameplay.Dungeon.Rooms
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class ChestView : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Sprite closedSprite;
        [SerializeField] private Sprite openedSprite;

        [Header("Свечение (необязательно)")]
        [Tooltip("Light2D + FlickerLight2D внутри сундука: светится, пока сундук закрыт")]
        [SerializeField] private FlickerLight2D glow;
        [Tooltip("Сила свечения открытого сундука (0 — гаснет совсем)")]
        [SerializeField, Range(0f, 1f)] private float openedGlow;

        private SpriteRenderer _renderer;

        public bool IsOpened { get; private set; }

        public event Action Clicked;

        private void Awake()
        {
            _renderer = GetComponent<SpriteRenderer>();
            if (closedSprite == null) closedSprite = _renderer.sprite;
            FitCollider();
        }

        public void SetOpened(bool opened)
        {
            IsOpened = opened;
            // SetOpened may be called before Awake has run, for example while the object is still
            // inactive, so the renderer is fetched here if needed.
            if (_renderer == null) _renderer = GetComponent<SpriteRenderer>();
            Sprite sprite = opened ? openedSprite : closedSprite;
            // A missing sprite for the requested state keeps whatever sprite is currently shown.
            if (sprite != null) _renderer.sprite = sprite;
            // Closed means full level 1, and opened uses openedGlow.
            if (glow != null) glow.SetLevel(opened ? openedGlow : 1f, false);
        }

        private void FitCollider()
        {
            // Runs once from Awake, so the collider matches the closed sprite and is not resized
            // by later sprite swaps.
            if (_renderer.sprite == null || !TryGetComponent(out BoxCollider2D box)) return;
            Bounds bounds = _renderer.sprite.bounds;
            // Sprite bounds are in local space, so the offset follows a sprite whose pivot is not
            // centred.
            box.offset = bounds.center;
            box.size = bounds.size;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!IsOpened) Clicked?.Invoke();
        }
    }
}
