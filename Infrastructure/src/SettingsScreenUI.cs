/*
 * Binds the settings controls both ways to the audio and screen services. Bind pushes the current
 * service values into the sliders and toggle and subscribes handlers. Each handler writes its new
 * value back to its service and refreshes the percentage labels, and Unbind removes the handlers.
 * Injection can arrive before or after the object is enabled, so Bind is reached from both
 * Construct and OnEnable, and OnDisable always unbinds.
 */
using Infrastructure.Services.Audio;
using Infrastructure.Services.Screen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Экран настроек (и для главного меню, и для паузы — один префаб):
/// громкость, полноэкранный режим.
/// </summary>
public class SettingsScreenUI : MonoBehaviour
{
    /// <summary>
    /// Every control and label is optional, and each is skipped when left unassigned.
    /// </summary>
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider sfxSlider;
    [Tooltip("Громкость озвучки рассказчика (необязательно)")]
    [SerializeField] private Slider voiceSlider;
    [SerializeField] private Toggle fullscreenToggle;
    [SerializeField] private TMP_Text musicValueLabel;
    [SerializeField] private TMP_Text sfxValueLabel;
    [SerializeField] private TMP_Text voiceValueLabel;

    private IAudioService _audio;
    private IScreenSettings _screen;

    [Inject]
    public void Construct(IAudioService audio, IScreenSettings screen)
    {
        _audio = audio;
        _screen = screen;

        // Construct приходит после OnEnable — объект уже может быть виден
        if (isActiveAndEnabled)
        {
            Bind();
        }
    }

    private void OnEnable()
    {
        // первый OnEnable, бывает, срабатывает до внедрения — на этот случай Bind() в Construct
        if (_audio != null)
        {
            Bind();
        }
    }

    private void OnDisable()
    {
        Unbind();
    }

    private void Bind()
    {
        // Clearing first means a second Bind, from Construct and then OnEnable or on re-enable,
        // never leaves a handler subscribed twice.
        Unbind();

        if (musicSlider != null)
        {
            // Sliders are forced to the 0–1 range that RefreshValueLabels turns into percentages.
            musicSlider.minValue = 0f;
            musicSlider.maxValue = 1f;
            // SetValueWithoutNotify shows the stored volume without firing onValueChanged. The
            // listener is added only afterwards, so opening the screen does not write values back
            // to the service.
            musicSlider.SetValueWithoutNotify(_audio.MusicVolume);
            musicSlider.onValueChanged.AddListener(HandleMusicChanged);
        }

        if (sfxSlider != null)
        {
            sfxSlider.minValue = 0f;
            sfxSlider.maxValue = 1f;
            sfxSlider.SetValueWithoutNotify(_audio.SfxVolume);
            sfxSlider.onValueChanged.AddListener(HandleSfxChanged);
        }

        if (voiceSlider != null)
        {
            voiceSlider.minValue = 0f;
            voiceSlider.maxValue = 1f;
            voiceSlider.SetValueWithoutNotify(_audio.VoiceVolume);
            voiceSlider.onValueChanged.AddListener(HandleVoiceChanged);
        }

        if (fullscreenToggle != null)
        {
            fullscreenToggle.SetIsOnWithoutNotify(_screen.Fullscreen);
            fullscreenToggle.onValueChanged.AddListener(HandleFullscreenChanged);
        }

        RefreshValueLabels();
    }

    private void Unbind()
    {
        if (musicSlider != null)
        {
            musicSlider.onValueChanged.RemoveListener(HandleMusicChanged);
        }

        if (sfxSlider != null)
        {
            sfxSlider.onValueChanged.RemoveListener(HandleSfxChanged);
        }

        if (voiceSlider != null)
        {
            voiceSlider.onValueChanged.RemoveListener(HandleVoiceChanged);
        }

        if (fullscreenToggle != null)
        {
            fullscreenToggle.onValueChanged.RemoveListener(HandleFullscreenChanged);
        }
    }

    private void HandleMusicChanged(float value)
    {
        _audio.MusicVolume = value;
        // Refreshing after each change keeps all three percentages in step with the service.
        RefreshValueLabels();
    }

    private void HandleSfxChanged(float value)
    {
        _audio.SfxVolume = value;
        RefreshValueLabels();
    }

    private void HandleVoiceChanged(float value)
    {
        _audio.VoiceVolume = value;
        RefreshValueLabels();
    }

    private void HandleFullscreenChanged(bool value)
    {
        // Fullscreen has no label, so no label refresh follows.
        _screen.Fullscreen = value;
    }

    /// <summary>
    /// Labels read back from the service rather than from the slider; for example, a volume of
    /// 0.756 becomes 76%.
    /// </summary>
    private void RefreshValueLabels()
    {
        if (musicValueLabel != null)
        {
            musicValueLabel.text = Mathf.RoundToInt(_audio.MusicVolume * 100f) + "%";
        }

        if (sfxValueLabel != null)
        {
            sfxValueLabel.text = Mathf.RoundToInt(_audio.SfxVolume * 100f) + "%";
        }

        if (voiceValueLabel != null)
        {
            voiceValueLabel.text = Mathf.RoundToInt(_audio.VoiceVolume * 100f) + "%";
        }
    }
}
