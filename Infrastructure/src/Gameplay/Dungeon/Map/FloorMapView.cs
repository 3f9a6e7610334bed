/*
 * Draws a local map of the run around the current floor node. The current node sits at the centre
 * of the content area, and each of its neighbours gets one node view and one corridor line, offset
 * by the difference in layer and row. Show stores the run, and Refresh rebuilds everything from
 * scratch after destroying the views it spawned before, so Refresh has to run again whenever the
 * run's current node changes. Clicks on any spawned node are forwarded as NodeClicked with that
 * node. SetInteractable pushes one shared flag to live nodes and to nodes created later.
 */
using System;
using System.Collections.Generic;
using Core.Dungeon;
using UnityEngine;

namespace Gameplay.Dungeon.Map
{
    /// <summary>Карта переходов: раскладка узлов и коридоров.</summary>
    public class FloorMapView : MonoBehaviour
    {
        [Header("Префабы")]
        [SerializeField] private MapNodeView nodePrefab;
        [SerializeField] private MapEdgeView edgePrefab;

        [Header("Раскладка")]
        [Tooltip("Куда класть узлы и коридоры (RectTransform без Layout Group). Если пусто — сама панель")]
        [SerializeField] private RectTransform content;
        [Tooltip("Расстояние по горизонтали до соседа")]
        [SerializeField] private float layerSpacing = 220f;
        [Tooltip("Расстояние по вертикали между соседями")]
        [SerializeField] private float rowSpacing = 160f;
        [Tooltip("Цвет коридоров")]
        [SerializeField] private Color edgeColor = new Color32(168, 159, 145, 255);

        /// <summary>
        /// Raised with the FloorNode of whichever spawned node view reported a click.
        /// </summary>
        public event Action<FloorNode> NodeClicked;

        private readonly List<MapNodeView> _nodes = new();
        private readonly List<MapEdgeView> _edges = new();
        private DungeonRun _run;
        private bool _interactable = true;

        public void Show(DungeonRun run)
        {
            _run = run;
            Refresh();
        }

        public void Refresh()
        {
            // Old views are removed first, so a null or finished run leaves the map empty.
            Clear();
            if (_run == null || _run.IsFinished) return;
            if (nodePrefab == null || edgePrefab == null)
            {
                Debug.LogError("FloorMapView: не назначены Node Prefab или Edge Prefab.", this);
                return;
            }
            // Without an assigned content, the panel's own transform must be a RectTransform, or
            // this cast throws.
            RectTransform contentArea = content != null ? content : (RectTransform) transform;
            FloorNode current = _run.Current;
            foreach (FloorNode neighbour in current.Neighbours)
            {
                // Corridors are instantiated before nodes, so later siblings (the nodes) render on
                // top of the lines.
                MapEdgeView edge = Instantiate(edgePrefab, contentArea);
                edge.Setup(Vector2.zero, Offset(current, neighbour), edgeColor);
                _edges.Add(edge);
            }
            AddNode(contentArea, current, Vector2.zero, true);
            foreach (FloorNode neighbour in current.Neighbours)
                AddNode(contentArea, neighbour, Offset(current, neighbour), false);
        }

        public void SetVisible(bool visible)
        {
            if (gameObject.activeSelf != visible) gameObject.SetActive(visible);
        }

        public void SetInteractable(bool value)
        {
            if (_interactable == value) return;
            _interactable = value;
            foreach (MapNodeView node in _nodes) node.SetInteractable(value);
        }

        /// <summary>
        /// The y term is negated so a higher row goes down on screen. With default spacing, a
        /// neighbour one layer and one row further than current lands at (220, -160).
        /// </summary>
        private Vector2 Offset(FloorNode from, FloorNode to) =>
            new Vector2((to.Layer - from.Layer) * layerSpacing, -(to.Row - from.Row) * rowSpacing);

        private void AddNode(RectTransform parent, FloorNode node, Vector2 position, bool isCurrent)
        {
            MapNodeView view = Instantiate(nodePrefab, parent);
            // Centred anchors make the position relative to the middle of the content area, where
            // the current node sits at zero.
            view.Rect.anchorMin = view.Rect.anchorMax = new Vector2(0.5f, 0.5f);
            view.Rect.anchoredPosition = position;
            // Receives the current interactable flag, so nodes built while input is disabled start
            // disabled.
            view.Setup(node, isCurrent, _interactable);
            view.Clicked += v => NodeClicked?.Invoke(v.Node);
            _nodes.Add(view);
        }

        private void Clear()
        {
            // The null checks skip views Unity has already destroyed. Destroy is deferred to the
            // end of the frame, so the lists are emptied right away instead.
            foreach (MapNodeView node in _nodes) if (node != null) Destroy(node.gameObject);
            foreach (MapEdgeView edge in _edges) if (edge != null) Destroy(edge.gameObject);
            _nodes.Clear();
            _edges.Clear();
        }
    }
}
