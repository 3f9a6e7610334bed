// Stand-in for the Unity engine (not Unity's code): Transform and RectTransform — the hierarchy,
// sibling order and positions as plain values (a world position is the parent's plus the local one).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentField;
        public Transform root => parentField == null ? this : parentField.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            // Parent rotation and scale are ignored, so the world position is only the sum of the
            // local offsets up the chain, while Unity rotates and scales each offset by its
            // parents.
            get => parentField == null ? localPosition : parentField.position + localPosition;
            set => localPosition = parentField == null ? value : value - parentField.position;
        }

        /// <summary>
        /// World rotation is just the local one here, while Unity combines it with every parent's
        /// rotation.
        /// </summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }

        public Vector3 lossyScale => parentField == null ? localScale : Scale(parentField.lossyScale, localScale);
        private static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public Vector3 TransformPoint(Vector3 point) => position + point;
        public Vector3 InverseTransformPoint(Vector3 point) => point - position;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            bool wasActive = gameObject.activeInHierarchy;
            var world = position;
            var scene = root.gameObject.SceneOf;
            SetParentSilently(newParent);
            if (newParent == null) gameObject.SceneOf = scene;
            if (worldPositionStays) position = world;
            if (!wasActive && gameObject.activeInHierarchy) Engine.Activate(gameObject);
            else if (wasActive && !gameObject.activeInHierarchy) Engine.Deactivate(gameObject);
        }

        internal void SetParentSilently(Transform newParent)
        {
            parentField?.children.Remove(this);
            parentField = newParent;
            newParent?.children.Add(this);
        }

        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public int GetSiblingIndex() => parentField == null ? 0 : parentField.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentField == null) return;
            var list = parentField.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>AddComponent&lt;RectTransform&gt; turns the Transform into a RectTransform.</summary>
        internal RectTransform BecomeRect()
        {
            var rect = new RectTransform { localPosition = localPosition, localRotation = localRotation, localScale = localScale };
            rect.gameObject = gameObject;
            gameObject.components[0] = rect;
            rect.parentField = parentField;
            if (parentField != null) parentField.children[parentField.children.IndexOf(this)] = rect;
            foreach (var child in children) { child.parentField = rect; rect.children.Add(child); }
            return rect;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 offsetMin;
        public Vector2 offsetMax;

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>
        /// Built from sizeDelta and pivot alone, so it matches Unity only when the anchors
        /// coincide; offsetMin and offsetMax are plain fields not tied to it, unlike Unity's
        /// derived properties.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
    }
}
