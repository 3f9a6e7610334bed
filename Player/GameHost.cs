// The host's part: what Unity itself does for the game. It registers the scenes (the "Build
// Settings"), each holding only its SceneContext with the scene's installer, makes the project
// context from ConfigsInstaller and ProjectInstaller, opens the launch scene and presses keys.
using System;
using System.Linq;
using System.Reflection;
using Infrastructure.Configs;
using Infrastructure.Installers;
using UnityEngine;
using UnityEngine.InputSystem;
using Zenject;

namespace Player
{
    public static class GameHost
    {
        /// <summary>One frame at 60 frames a second.</summary>
        public const float FrameSeconds = 1f / 60f;

        /// <summary>
        /// Boots the game into <paramref name="launchScene"/>. <paramref name="buildScene"/>, if
        /// given, adds a scene's objects while it is being built, before its context injects them.
        /// Each of <paramref name="configs"/> goes into the ConfigsInstaller field of its type, as
        /// the asset would hold it; the GameConfig is required.
        /// </summary>
        public static void Boot(string launchScene, string dataPath, Action<string> buildScene, params ScriptableObject[] configs)
        {
            var config = configs.OfType<GameConfig>().Single();
            Engine.Reset();
            Engine.PersistentDataPath = dataPath;
            Engine.RegisterScene(config.MainMenuScene, SceneWith<MainMenuInstaller>);
            Engine.RegisterScene(config.GameScene, SceneWith<VillageInstaller>);
            Engine.RegisterScene(config.DungeonScene, SceneWith<DungeonInstaller>);
            if (buildScene != null) Engine.SceneBuilding += buildScene;

            var installer = ScriptableObject.CreateInstance<ConfigsInstaller>();
            foreach (var field in typeof(ConfigsInstaller).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                field.SetValue(installer, configs.FirstOrDefault(c => field.FieldType.IsInstanceOfType(c)));

            var project = Engine.NewPrefab("ProjectContext");
            var context = project.AddComponent<ProjectContext>();
            context.ScriptableObjectInstallers.Add(installer);
            context.Installers.Add(project.AddComponent<ProjectInstaller>());
            ProjectContext.Prefab = project;

            Engine.OpenScene(launchScene);
        }

        private static void SceneWith<TInstaller>() where TInstaller : MonoInstaller
        {
            var go = new GameObject("SceneContext");
            var context = go.AddComponent<SceneContext>();
            context.Installers.Add(go.AddComponent<TInstaller>());
        }

        /// <summary>Presses the named key for the next frame; false for a name it does not know.</summary>
        public static bool Press(string key)
        {
            var keyboard = Keyboard.current;
            var control = key switch
            {
                "escape" => keyboard.escapeKey,
                "enter" => keyboard.enterKey,
                "up" => keyboard.upArrowKey,
                "down" => keyboard.downArrowKey,
                "1" => keyboard.digit1Key,
                "2" => keyboard.digit2Key,
                "3" => keyboard.digit3Key,
                "4" => keyboard.digit4Key,
                "5" => keyboard.digit5Key,
                "6" => keyboard.digit6Key,
                _ => null,
            };
            control?.Press();
            return control != null;
        }
    }
}
