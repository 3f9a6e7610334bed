using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Zenject;
using Infrastructure.Services.Income;
using Infrastructure.Services.Progress;
using Gameplay.Effects;

namespace Gameplay.Village
{
	/// <summary>
	/// Свет деревни:
	/// — общий свет сцены (Global Light 2D): тусклый по умолчанию, плавно ярче после
	///   победы над боссом; если не назначен — ищется в сцене;
	/// — очаг (Light2D + FlickerLight2D): вспышка на клик, после победы над боссом сильнее;
	/// — огни в окнах (FlickerLight2D + Light2D): темны до победы над боссом, загораются после.
	/// </summary>
	public class VillageLighting : MonoBehaviour
	{
		[Header("Общий свет")]
		[Tooltip("Global Light 2D сцены")]
		[SerializeField] private Light2D globalLight;
		[Min(0f)]
		[SerializeField] private float globalIntensity = 0.25f;
		[Tooltip("Яркость после победы над боссом — «в мире стало светлее»")]
		[Min(0f)]
		[SerializeField] private float globalIntensityAfterBoss = 0.55f;
		[Header("Очаг")]
		[Tooltip("Свет очага (Light2D + FlickerLight2D)")]
		[SerializeField] private FlickerLight2D hearthLight;
		[Tooltip("Вспышка при клике по очагу (во сколько раз ярче)")]
		[Min(1f)]
		[SerializeField] private float clickFlash = 1.6f;
		[Min(0f)]
		[SerializeField] private float clickFlashSeconds = 0.4f;
		[Tooltip("Сила очага после победы над боссом — разгорается")]
		[Min(1f)]
		[SerializeField] private float hearthLevelAfterBoss = 1.5f;
		[Header("Окна")]
		[Tooltip("Огни в окнах (Light2D + FlickerLight2D): загораются после победы над боссом")]
		[SerializeField] private List<FlickerLight2D> windowLights = new List<FlickerLight2D>();
		[Header("Плавность")]
		[Tooltip("Сколько секунд деревня светлеет после победы")]
		[Min(0.1f)]
		[SerializeField] private float brightenSeconds = 3f;

		private IIdleIncomeService _income;
		private IProgressService _progress;

		private int _clicksLeft;
		private float _globalTarget;

		[Inject]
		public void Construct(IIdleIncomeService income, IProgressService progress)
		{
			_income = income;
			_progress = progress;
		}

		private void Start()
		{
			if (globalLight == null)
			{
				// Only active lights are searched, and the first global one wins; if none is
				// found, Update does nothing.
				foreach (Light2D l in Object.FindObjectsByType<Light2D>(
					FindObjectsInactive.Exclude, FindObjectsSortMode.None))
				{
					if (l.lightType == Light2D.LightType.Global)
					{
						globalLight = l;
						break;
					}
				}
			}
			// The count is taken before subscribing, so the first change is compared with the real
			// value, not zero.
			_clicksLeft = _income.ClicksLeft;
			_income.ClicksChanged += OnClicksChanged;
			_progress.Changed += Refresh;
			Refresh();
			// цель первого кадра — без рывка от инспекторного значения до настоящей яркости
			if (globalLight != null)
				globalLight.intensity = _globalTarget;
		}

		private void OnDestroy()
		{
			if (_income != null)
				_income.ClicksChanged -= OnClicksChanged;
			if (_progress != null)
				_progress.Changed -= Refresh;
		}

		private void Update()
		{
			if (globalLight == null)
				return;
			// The step covers the full range in brightenSeconds in either direction: 0.25 to 0.55
			// over 3 s moves 0.1 per second. Unscaled time keeps it moving while the game is
			// paused.
			float step = Mathf.Abs(globalIntensityAfterBoss - globalIntensity) / brightenSeconds * Time.unscaledDeltaTime;
			globalLight.intensity = Mathf.MoveTowards(globalLight.intensity, _globalTarget, step);
		}

		private void OnClicksChanged()
		{
			// вспышка только когда кликов стало меньше, то есть был клик
			int left = _income.ClicksLeft;
			// Clicks going back up, as on a refill, give no flash.
			if (left < _clicksLeft && hearthLight != null)
				hearthLight.Pulse(clickFlash, clickFlashSeconds);
			_clicksLeft = left;
		}

		/// <summary>До победы над боссом — спокойное состояние; после — светлее и окна горят.</summary>
		private void Refresh()
		{
			bool bossDefeated = _progress.BossDefeated;
			// Only the target changes here; Update moves the light toward it.
			_globalTarget = bossDefeated ? globalIntensityAfterBoss : globalIntensity;
			if (hearthLight != null)
				hearthLight.SetLevel(bossDefeated ? hearthLevelAfterBoss : 1f, false);
			foreach (FlickerLight2D window in windowLights)
			{
				if (window != null)
					window.SetLevel(bossDefeated ? 1f : 0f, false);
			}
		}
	}
}
