/*
 * On Start, fills the mentor's upgrade panel straight from UpgradeConfig.Upgrades. It destroys any
 * UpgradeButton under the container, inactive ones included, then creates one injected button per
 * entry, in config order, and calls Setup with its id.
 */
using UnityEngine;
using Zenject;
using Infrastructure.Configs;

namespace Gameplay.Village
{
	/// <summary>
	/// Пустая панель наставника заполняется из UpgradeConfig: по UpgradeButton
	/// на каждое улучшение, порядок — как в конфиге.
	/// </summary>
	public class UpgradesPanel : MonoBehaviour
	{
		[Tooltip("Префаб кнопки с компонентом UpgradeButton")]
		[SerializeField] private UpgradeButton buttonPrefab;
		[Tooltip("Куда класть кнопки (объект с Grid/Vertical Layout Group). Если пусто — сама панель")]
		[SerializeField] private Transform container;

		private DiContainer _diContainer;
		private UpgradeConfig _config;

		[Inject]
		public void Construct(DiContainer diContainer, UpgradeConfig config)
		{
			_diContainer = diContainer;
			_config = config;
		}

		private void Start()
		{
			// Without a prefab, the panel logs an error and keeps existing children.
			if (buttonPrefab == null)
			{
				Debug.LogError("UpgradesPanel: не назначен Button Prefab.", this);
				return;
			}
			// Falls back to the panel's own transform when no container is set.
			Transform parent = container != null ? container : transform;
			foreach (UpgradeButton button in parent.GetComponentsInChildren<UpgradeButton>(true))
				Destroy(button.gameObject);
			foreach (UpgradeConfig.Entry entry in _config.Upgrades)
				_diContainer.InstantiatePrefabForComponent<UpgradeButton>(buttonPrefab, parent)
					.Setup(entry.Id);
		}
	}
}
