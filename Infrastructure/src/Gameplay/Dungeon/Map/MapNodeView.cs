/*
 * Draws one node of the floor map as a button. Setup stores the node and rewires the click to
 * raise Clicked. It enables the button only for a non-current node the caller allows, and sets the
 * background color and icon. SetInteractable later toggles clicks under the same rule. The icon
 * shows the hero on the current node, the boss always, unknownIcon for unvisited nodes, and the
 * room type otherwise.
 */
using System;
using Core.Dungeon;
using Infrastructure.Services.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay.Dungeon.Map
{
    [RequireComponent(typeof(Button))]
    public class MapNodeView : MonoBehaviour
    {
        [Header("Иконки")]
        [SerializeField] private Sprite heroIcon;
        [SerializeField] private Sprite unknownIcon;
        [SerializeField] private Sprite bossIcon;
        [SerializeField] private Sprite entranceIcon;
        [SerializeField] private Sprite stairsIcon;
        [SerializeField] private Sprite fightIcon;
        [SerializeField] private Sprite chestIcon;
        [SerializeField] private Sprite restIcon;
        [SerializeField] private Sprite trapIcon;

        [Tooltip("Фон узла (круг)")] 
        [SerializeField] private Image background;
        [Tooltip("Иконка поверх фона")] 
        [SerializeField] private Image icon;

        [Header("Цвета фона (палитра диздока)")]
        [SerializeField] private Color currentColor = new Color32(0xFF, 0x7A, 0x1A, 0xFF);
        [SerializeField] private Color roomColor = new Color32(0x2B, 0x27, 0x24, 0xFF);
        [SerializeField] private Color iconColor = Color.white;
        
        private Button _button;
        /// <summary>
        /// Kept so SetInteractable can never enable the current node.
        /// </summary>
        private bool _isCurrent;
        
        public FloorNode Node { get; private set; }
        public event Action<MapNodeView> Clicked;
        
        public RectTransform Rect => (RectTransform)transform;

        public void Setup(FloorNode node, bool isCurrent, bool interactable)
        {
            Node = node;
            _isCurrent = isCurrent;
            // The node id goes into the object name, e.g. Node_5 for id 5.
            name = $"Node_{node.Id}";

            _button = GetComponent<Button>();

            OwnClickSound.Mark(_button, false);
            
            // Clearing first keeps a reused view from raising Clicked once per earlier Setup.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(() => Clicked?.Invoke(this));
            _button.interactable = interactable && !isCurrent;
                
            if (background != null)
                background.color = isCurrent ? currentColor : roomColor;

            if (icon != null)
            {
                var sprite = IconFor(node, isCurrent);
                icon.sprite = sprite;
                // An Image without a sprite draws a plain rectangle, so a missing icon is hidden
                // instead.
                icon.enabled = sprite != null;
                icon.color = iconColor;
                icon.preserveAspect = true;
                // The icon does not catch raycasts, leaving clicks to the graphics beneath it.
                icon.raycastTarget = false;
            }
        }

        public void SetInteractable(bool interactable)
        {
            // Does nothing before Setup has run.
            if (_button != null && Node != null)
                _button.interactable = interactable && !_isCurrent;
        }

        private Sprite IconFor(FloorNode node, bool isCurrent)
        {
            if (isCurrent)
                return heroIcon;

            // Босс узнаваем сразу: его нужно найти, чтобы зачистить этаж.
            if (node.Type == RoomType.Boss)
                return bossIcon;

            // An unvisited Chest shows unknownIcon and a visited one shows chestIcon, while an
            // unvisited Boss still shows bossIcon.
            if (!node.IsVisited)
                return unknownIcon;

            switch (node.Type)
            {
                case RoomType.Entrance:
                    return entranceIcon;
                case RoomType.Stairs:
                    return stairsIcon;
                case RoomType.Fight:
                    return fightIcon;
                case RoomType.Chest:
                    return chestIcon;
                case RoomType.Rest:
                    return restIcon;
                case RoomType.Trap:
                    return trapIcon;
                default:
                    return unknownIcon;
            }
        }
    }
}
