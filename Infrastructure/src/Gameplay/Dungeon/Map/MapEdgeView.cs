/*
 * Stretches a UI Image into a straight line between two points given in its parent's centred
 * space. The rect is centred on the midpoint, is as long as the distance between the points, and
 * is rotated to the segment's angle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay.Dungeon.Map
{
    /// <summary>Коридор между комнатами карты: прямоугольник-линия в прототип-UI.</summary>
    [RequireComponent(typeof(Image))]
    public class MapEdgeView : MonoBehaviour
    {
        [SerializeField, Min(1f)] private float thickness = 6f;

        public void Setup(Vector2 from, Vector2 to, Color color)
        {
            RectTransform rect = (RectTransform) transform;
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            Vector2 delta = to - from;
            rect.anchoredPosition = (from + to) * 0.5f;
            rect.sizeDelta = new Vector2(delta.magnitude, thickness);
            // From (0,0) to (220,-160), the rect has length about 272, centre (110,-80) and
            // rotation about -36 degrees.
            rect.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
            Image image = GetComponent<Image>();
            image.color = color;
            // The line never takes pointer raycasts.
            image.raycastTarget = false;
        }
    }
}
