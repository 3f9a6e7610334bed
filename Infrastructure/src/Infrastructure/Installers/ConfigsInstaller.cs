/*
 * Asset-based installer that registers one instance of each game configuration asset in the
 * container, so services receive their configs through injection. Each serialized field passes
 * through OrDefault before binding. A field left empty in the inspector is replaced by a freshly
 * created instance with the type's default values, and a warning is logged. Every binding uses
 * AsSingle, so all consumers of a config type share the same instance.
 */
using Infrastructure.Configs;
using UnityEngine;
using Zenject;

namespace Infrastructure.Installers
{
    [CreateAssetMenu(fileName = "ConfigsInstaller", menuName = "Installers/Configs Installer")]
    public class ConfigsInstaller : ScriptableObjectInstaller<ConfigsInstaller>
    {
        /// <summary>
        /// Assets assigned in the inspector; any left empty is replaced at install time by
        /// OrDefault.
        /// </summary>
        [SerializeField] private GameConfig gameConfig;
        [SerializeField] private DungeonConfig dungeonConfig;
        [SerializeField] private RoomsConfig roomsConfig;
        [SerializeField] private HeroConfig heroConfig;
        [SerializeField] private EncounterTable encounterTable;
        [SerializeField] private BalanceConfig balanceConfig;
        [SerializeField] private UpgradeConfig upgradeConfig;
        [SerializeField] private SkillConfig skillConfig;
        [SerializeField] private NarratorConfig narratorConfig;
        [SerializeField] private TutorialConfig tutorialConfig;
        [SerializeField] private AudioConfig audioConfig;
        [SerializeField] private LightingConfig lightingConfig;
        [SerializeField] private ComicConfig comicConfig;

        public override void InstallBindings()
        {
            Container.BindInstance(OrDefault(tutorialConfig)).AsSingle();
            Container.BindInstance(OrDefault(audioConfig)).AsSingle();
            Container.BindInstance(OrDefault(lightingConfig)).AsSingle();
            Container.BindInstance(OrDefault(comicConfig)).AsSingle();
            Container.BindInstance(OrDefault(narratorConfig)).AsSingle();
            Container.BindInstance(OrDefault(upgradeConfig)).AsSingle();
            Container.BindInstance(OrDefault(skillConfig)).AsSingle();
            Container.BindInstance(OrDefault(gameConfig)).AsSingle();
            Container.BindInstance(OrDefault(dungeonConfig)).AsSingle();
            Container.BindInstance(OrDefault(roomsConfig)).AsSingle();
            Container.BindInstance(OrDefault(heroConfig)).AsSingle();
            Container.BindInstance(OrDefault(encounterTable)).AsSingle();
            Container.BindInstance(OrDefault(balanceConfig)).AsSingle();
        }

        /// <summary>
        /// Returns the assigned asset unchanged. For a missing one it creates a runtime instance
        /// that holds whatever defaults the config class declares and is not saved as an asset.
        /// </summary>
        private static T OrDefault<T>(T config) where T : ScriptableObject
        {
            if (config != null)
                return config;

            Debug.LogWarning($"ConfigsInstaller: не назначен {typeof(T).Name}, используются значения по умолчанию.");
            return ScriptableObject.CreateInstance<T>();
        }
    }
}
