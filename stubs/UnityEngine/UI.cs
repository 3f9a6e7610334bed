// Stand-in for the Unity engine (not Unity's code): the uGUI package (UnityEngine.UI), UnityEvent
// and the event system. Values and events work; nothing draws. Clicks: a caller invokes the
// pointer handlers or Button.onClick directly; EventSystem.RaycastAll finds raycast-target graphics
// whose rectangle holds the pointer, frontmost first.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);
        public void RemoveAllListeners() => _listeners.Clear();
        public void Invoke() { foreach (var listener in _listeners.ToList()) listener(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _listeners.Remove(call);
        public void Invoke(T0 arg0) { foreach (var listener in _listeners.ToList()) listener(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) => currentInputModule = eventSystem?.currentInputModule;
        public Vector2 position;
        public BaseInputModule currentInputModule;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour { }
    public class BaseInputModule : UIBehaviour { }
    public class Physics2DRaycaster : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();

        private void OnEnable() { if (current == null) current = this; }
        private void OnDisable() { if (current == this) current = null; }

        /// <summary>
        /// Unlike Unity, results are appended without clearing the list first, and no raycaster or
        /// canvas is consulted: every active Graphic in the scenes is tested.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            var order = new List<UI.Graphic>();
            void Walk(Transform t)
            {
                if (!t.gameObject.activeInHierarchy) return;
                order.AddRange(t.gameObject.GetComponents<UI.Graphic>());
                foreach (var child in t.children.ToList()) Walk(child);
            }
            foreach (var root in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.parent == null)) Walk(root);

            foreach (var graphic in Enumerable.Reverse(order))
            {
                if (!graphic.raycastTarget || !graphic.isActiveAndEnabled || !(graphic.transform is RectTransform rect)) continue;
                var centre = rect.position;
                var half = rect.sizeDelta * 0.5f;
                var p = eventData.position;
                // The hit box is centred on the world position with sizeDelta as its size,
                // ignoring pivot, anchors and scale, which Unity's rectangle test takes into
                // account.
                if (Math.Abs(p.x - centre.x) <= half.x && Math.Abs(p.y - centre.y) <= half.y)
                    raycastResults.Add(new RaycastResult { gameObject = graphic.gameObject });
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced }
        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
    }

    public class Outline : UIBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        public bool IsInteractable()
        {
            // ignoreParentGroups is not checked, so every CanvasGroup up to the root counts,
            // unlike Unity, which stops at a group that sets it.
            for (var t = transform; t != null; t = t.parent)
                foreach (var group in t.GetComponents<CanvasGroup>())
                    if (!group.interactable) return false;
            return interactable;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>A click reaches the listeners only while the button is active and interactable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // No pointer button is checked, whereas Unity's Button reacts to the left button only.
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool _isOn;

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value) return;
                SetIsOnWithoutNotify(value);
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            _isOn = value;
            // Unity keeps the check graphic enabled and fades its alpha instead.
            if (graphic != null) graphic.enabled = value;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        /// <summary>
        /// Changing minValue or maxValue does not re-clamp the current value, as Unity's setters
        /// do.
        /// </summary>
        public float minValue;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();
        private float _value;

        public float value
        {
            get => _value;
            set
            {
                var old = _value;
                SetValueWithoutNotify(value);
                if (_value != old) onValueChanged.Invoke(_value);
            }
        }

        public void SetValueWithoutNotify(float input)
        {
            _value = Mathf.Clamp(input, minValue, maxValue);
        }
    }

    public class GraphicRaycaster : UIBehaviour { }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public float matchWidthOrHeight;
    }
}
