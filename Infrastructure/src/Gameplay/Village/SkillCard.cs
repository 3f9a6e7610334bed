/*
 * Displays one skill from ISkillService and acts on clicks in one of two modes: Shop buys the
 * skill for embers, and Loadout equips or unequips it. Setup fixes the skill and mode; until then,
 * Refresh and Click do nothing and the button stays disabled from Awake. Refresh redraws the
 * texts, the optional chips and the mode-specific status. It runs on Setup, on enable and on every
 * Changed event from the skill and progress services, so cards stay current without their parent
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zenject;
using Infrastructure.Services.Skills;
using Infrastructure.Services.Progress;
using Infrastructure.Services.Audio;
using Infrastructure.Configs;
using Core.Combat;

namespace Gameplay.Village
{
	/// <summary>
	/// Карточка навыка — general-purpose, ставится на любой экран с навыками.
	/// Режим Shop: изучить за угли. Режим Loadout: в билд-слот или убрать.
	/// Имя, описание, цена, стоимость в пламени и перезарядка — из конфига навыков
	/// через ISkillService.
	/// Верстка свободная: все тексты опциональны, цена и перезарядка — чипами,
	/// статус покупки — иконкой углячка у цены.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class SkillCard : MonoBehaviour
	{
		public enum Mode { Shop, Loadout }

		[Header("Тексты (все необязательные)")]
		[SerializeField] private TMP_Text nameText;
		[SerializeField] private TMP_Text descriptionText;
		[Tooltip("Цена в пламени и перезарядка одной строкой (если чипов нет)")]
		[SerializeField] private TMP_Text statsText;
		[Tooltip("Цена в углях / «Изучен» / «В билде» / «Добавить»")]
		[SerializeField] private TMP_Text statusText;
		[Header("Чипы (необязательные)")]
		[Tooltip("Чип с огоньком: цена в пламени")]
		[SerializeField] private GameObject _costChip;
		[SerializeField] private TMP_Text _costText;
		[Tooltip("Чип с часами: перезарядка или «1 раз»")]
		[SerializeField] private GameObject _cooldownChip;
		[SerializeField] private TMP_Text _cooldownText;
		[Tooltip("Уголёк у цены: виден, только пока приём продаётся")]
		[SerializeField] private Image _statusIcon;

		private SkillId _skill;
		private Mode _mode;
		private bool _configured;

		/// <summary>
		/// Chip display needs both chip objects. statsText, if assigned, is filled either way.
		/// </summary>
		private bool HasChips => _costChip != null && _cooldownChip != null;
		private Button _button;
		private ISkillService _skills;
		private IProgressService _progress;
		private IAudioService _audio;

		[Inject]
		public void Construct(ISkillService skills, IProgressService progress,
			IAudioService audio)
		{
			_audio = audio;
			_skills = skills;
			_progress = progress;
			// Subscribed at injection, before Setup. Refresh ignores these events until the card
			// is configured.
			_skills.Changed += Refresh;
			_progress.Changed += Refresh;
		}

		public void Setup(SkillId skill, Mode mode)
		{
			_skill = skill;
			_mode = mode;
			_configured = true;
			name = $"Skill_{skill}_{mode}";
			Refresh();
		}

		private void Awake()
		{
			_button = GetComponent<Button>();
			// Stays disabled until the first configured Refresh sets interactability from the
			// service.
			_button.interactable = false;
			_button.onClick.AddListener(Click);
			OwnClickSound.Mark(_button, true); // звук клика карточка отыгрывает сама
		}

		private void OnEnable() => Refresh();

		private void OnDestroy()
		{
			if (_skills != null)
				_skills.Changed -= Refresh;
			if (_progress != null)
				_progress.Changed -= Refresh;
		}

		private void Click()
		{
			if (!_configured)
				return;
			// In Shop mode the sound reports whether TryBuy succeeded; a failed purchase plays the
			// denied sound.
			if (_mode == Mode.Shop)
				_audio.Play(_skills.TryBuy(_skill) ? Sfx.UpgradeBought : Sfx.Denied);
			else
			{
				_skills.ToggleEquipped(_skill);
				_audio.Play(Sfx.ButtonClick); // в билд взял/убрал — не покупка
			}
		}

		/// <summary>Перерисовать карточку по текущему состоянию навыка.</summary>
		private void Refresh()
		{
			if (!_configured || _skills == null)
				return;
			// Setup мог прийти до Awake — добираем ссылку здесь
			if (_button == null)
				_button = GetComponent<Button>();
			// If the config has no entry for the id, the card is left as it was.
			SkillConfig.Entry info = _skills.Info(_skill);
			if (info == null)
				return;

			if (nameText != null)
				nameText.text = info.DisplayName;
			if (descriptionText != null)
				descriptionText.text = info.Description;
			if (statsText != null)
				statsText.text = Stats(info);
			// чипы — цена и перезарядка иконками
			if (HasChips)
			{
				// A zero flame cost hides the cost chip. The cooldown chip shows for
				// once-per-combat skills or any positive cooldown, and once-per-combat replaces
				// the cooldown number.
				_costChip.SetActive(info.FlameCost > 0);
				if (_costText != null)
					_costText.text = info.FlameCost.ToString();
				_cooldownChip.SetActive(info.OncePerCombat || info.Cooldown > 0);
				if (_cooldownText != null)
					_cooldownText.text = info.OncePerCombat ? "1 раз" : info.Cooldown.ToString();
			}

			if (_mode == Mode.Shop)
				RefreshShop(info);
			else
				RefreshLoadout();
		}

		private void RefreshShop(SkillConfig.Entry info)
		{
			bool learned = _skills.IsLearned(_skill);
			// Starting and learned skills are not for sale, so the ember icon is hidden for them.
			bool forSale = !_skills.IsStarting(_skill) && !learned;
			// With an icon the price is the bare number, e.g. 50. Without one, the ember word
			// follows it.
			string priceText = _statusIcon != null
				? info.Price.ToString()
				: $"{info.Price} углей";
			SetStatus(_skills.IsStarting(_skill) ? "Известен с начала"
				: learned ? "Изучен" : priceText, forSale);
			_button.interactable = _skills.CanBuy(_skill);
		}

		private void RefreshLoadout()
		{
			bool equipped = _skills.IsEquipped(_skill);
			// An equipped card stays clickable so the skill can be removed. An unequipped card is
			// clickable only while a slot is free; otherwise its status is blank and the button is
			// disabled.
			SetStatus(equipped ? "В билде" : _skills.HasFreeSlot ? "Добавить" : "", false);
			_button.interactable = equipped || _skills.HasFreeSlot; // в билд взять нельзя — кнопка закрыта
		}

		private void SetStatus(string text, bool showIcon)
		{
			if (statusText != null)
				statusText.text = text;
			if (_statusIcon != null)
				_statusIcon.gameObject.SetActive(showIcon);
		}

		public static string Stats(SkillConfig.Entry info)
		{
			// Example: FlameCost 2 with Cooldown 3 gives the minus-2 flame line plus a cooldown 3
			// line. FlameCost 0 with OncePerCombat gives the no-flame label plus the
			// once-per-combat line, which takes precedence over any cooldown.
			string stats = info.FlameCost > 0 ? $"−{info.FlameCost} пламени" : "без пламени";
			if (info.OncePerCombat)
				stats += "\nраз за бой";
			else if (info.Cooldown > 0)
				stats += $"\nперезарядка {info.Cooldown}";
			return stats;
		}
	}
}
