/*
 * Shows one upgrade from IUpgradeService as a buyable card. Setup fixes the upgrade id and
 * redraws; clicks call TryBuy and play a bought or denied sound. Refresh recomputes the name,
 * level text, price, description, level dots and button state. It runs on Setup, on enable and on
 * every Changed event of the upgrade and progress services. Until Setup runs, nothing is drawn and
 * the button stays disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zenject;
using Infrastructure.Services.Upgrades;
using Infrastructure.Services.Progress;
using Infrastructure.Services.Audio;
using Infrastructure.Configs;
using Core.Economy;

namespace Gameplay.Village
{
	/// <summary>
	/// Карточка категорийного улучшения — general-purpose, точками: точка на уровень
	/// (полная = куплена), цена углем; на максимуме точки заполнены. Верстка свободная:
	/// имя и описание из конфига улучшений, цена, точки и углячок — опциональны.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class UpgradeButton : MonoBehaviour
	{
		[Header("Тексты (все необязательные)")]
		[SerializeField] private TMP_Text nameText;
		[Tooltip("«2 / 3»")]
		[SerializeField] private TMP_Text levelText;
		[SerializeField] private TMP_Text priceText;
		[SerializeField] private TMP_Text descriptionText;
		[Header("Точки уровней и цена (необязательные)")]
		[Tooltip("Ряд точек уровней")]
		[SerializeField] private RectTransform _dotsRow;
		[Tooltip("Образец точки: копируется по числу уровней (сам скрыт)")]
		[SerializeField] private Image _dotTemplate;
		[SerializeField] private Color boughtDotColor = new Color32(255, 122, 26, 255);
		[SerializeField] private Color emptyDotColor = new Color32(74, 68, 63, 255);
		[Tooltip("Уголёк у цены: скрывается на максимальном уровне")]
		[SerializeField] private Image _priceIcon;

		/// <summary>
		/// Pool of dot copies made from the template. It grows to the highest maxLevel seen and
		/// never shrinks; extra dots are hidden instead.
		/// </summary>
		private readonly List<Image> _dots = new List<Image>();

		private UpgradeId _upgrade;
		private bool _configured;

		private Button _button;
		private IUpgradeService _upgrades;
		private IProgressService _progress;
		private IAudioService _audio;

		[Inject]
		public void Construct(IUpgradeService upgrades, IProgressService progress,
			IAudioService audio)
		{
			_audio = audio;
			_upgrades = upgrades;
			_progress = progress;
			// Subscribed at injection. Refresh ignores these events until Setup has run.
			_upgrades.Changed += Refresh;
			_progress.Changed += Refresh;
		}

		public void Setup(UpgradeId upgrade)
		{
			_upgrade = upgrade;
			_configured = true;
			name = $"Upgrade_{upgrade}";
			Refresh();
		}

		private void Awake()
		{
			_button = GetComponent<Button>();
			_button.interactable = false;
			_button.onClick.AddListener(Buy);
			OwnClickSound.Mark(_button, true); // звук клика кнопка отыгрывает сама
		}

		private void OnEnable() => Refresh();

		private void OnDestroy()
		{
			if (_upgrades != null)
				_upgrades.Changed -= Refresh;
			if (_progress != null)
				_progress.Changed -= Refresh;
		}

		private void Buy()
		{
			if (_configured)
				_audio.Play(_upgrades.TryBuy(_upgrade) ? Sfx.UpgradeBought : Sfx.Denied);
		}

		private void Refresh()
		{
			if (!_configured || _upgrades == null)
				return;
			// Setup мог прийти до Awake — добираем ссылку здесь
			if (_button == null)
				_button = GetComponent<Button>();

			UpgradeConfig.Entry info = _upgrades.Info(_upgrade);
			bool maxed = _upgrades.IsMaxed(_upgrade);
			int level = _upgrades.GetLevel(_upgrade);
			int maxLevel = _upgrades.MaxLevel(_upgrade);
			if (nameText != null)
				nameText.text = info != null ? info.DisplayName : _upgrade.ToString();
			if (levelText != null)
				levelText.text = $"{level} / {maxLevel}";
			if (priceText != null)
				priceText.text = maxed ? "Макс."
					: _priceIcon != null ? _upgrades.NextPrice(_upgrade).ToString()
					: $"{_upgrades.NextPrice(_upgrade)} углей";
			if (_priceIcon != null)
				_priceIcon.gameObject.SetActive(!maxed); // на максимуме цены нет
			if (descriptionText != null && info != null)
				descriptionText.text = info.Description;

			// точки уровней: полная = куплен уровень, пустая = ещё не куплен
			RefreshDots(level, maxLevel);
			// Button state comes only from CanBuy, independently of the maxed check above.
			_button.interactable = _upgrades.CanBuy(_upgrade);
		}

		private void RefreshDots(int level, int maxLevel)
		{
			if (_dotsRow == null || _dotTemplate == null)
				return;
			// Copies are added only up to maxLevel. The loop below sets their active state,
			// overriding whatever state was copied from the template.
			while (_dots.Count < maxLevel)
			{
				Image dot = Instantiate(_dotTemplate, _dotsRow); // копируется сам образец
				dot.name = "Dot";
				_dots.Add(dot);
			}
			// Example: at level 2 of 3, dots 0 and 1 get the bought color and dot 2 the empty
			// color. With a pool of 4 and maxLevel 3, dot 3 is hidden.
			for (int i = 0; i < _dots.Count; i++)
			{
				_dots[i].gameObject.SetActive(i < maxLevel);
				_dots[i].color = i < level ? boughtDotColor : emptyDotColor;
			}
		}
	}
}
