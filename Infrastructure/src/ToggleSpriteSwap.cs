using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Подкладывает спрайт заднику тумблера по его значению: зажжённый огонёк / потушенный.
/// Собственный graphic тумблера отключается, чтобы Toggle не перекрашивал картинку.
/// Вешается на корень тумблера с дочерним Image.
/// </summary>
[RequireComponent(typeof(Toggle))]
public class ToggleSpriteSwap : MonoBehaviour
{
    [SerializeField] private Image image;
    [Tooltip("Включено — зажжённый огонёк")] [SerializeField] private Sprite onSprite;
    [Tooltip("Выключено — потухший огонёк")] [SerializeField] private Sprite offSprite;

    private Toggle _toggle;

    private void Awake()
    {
        _toggle = GetComponent<Toggle>();

        if (image == null)
        {
            image = _toggle.targetGraphic as Image;
        }

        // A separate checkmark is hidden. If the graphic is the image itself, it stays visible.
        if (_toggle.graphic != null && _toggle.graphic != image)
        {
            _toggle.graphic.gameObject.SetActive(false);
        }

        // With no graphic, Toggle has nothing of its own to show or hide, so the sprite alone
        // shows the state.
        _toggle.graphic = null;
        _toggle.onValueChanged.AddListener(Apply);
    }

    private void OnEnable()
    {
        // Sets the sprite for the current value on every enable.
        Apply(_toggle != null && _toggle.isOn);
    }

    private void LateUpdate()
    {
        // Если спрайт подменили со стороны, возвращаем нужный следом.
        if (image != null && image.sprite != (_toggle.isOn ? onSprite : offSprite))
        {
            Apply(_toggle.isOn);
        }
    }

    private void Apply(bool isOn)
    {
        Sprite sprite = isOn ? onSprite : offSprite;

        // A missing sprite leaves the current one in place.
        if (image != null && sprite != null)
        {
            image.sprite = sprite;
        }
    }
}
