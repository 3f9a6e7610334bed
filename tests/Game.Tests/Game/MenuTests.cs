/*
 * Drives a hand-built main menu through TestGame: BuildMenu is the MainMenu scene builder, keys go
 * in through Choose, and the tests check the state machine, which panels are active, the settings
 * controls and the save folder. Tests that need persistence boot a second game on the first game's
 * DataPath and read back what the first one stored. BuildMenu overwrites the fields each time it
 * runs, so the assertions see the objects of the latest build.
 */
using System.IO;
using Infrastructure.Services.Audio;
using Infrastructure.Services.Progress;
using Infrastructure.Services.SaveLoad;
using Infrastructure.StateMachine;
using Infrastructure.StateMachine.States;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Game
{
    public class MenuTests
    {
        private GameObject _wheel, _about, _settings;
        private BackButton _back;
        private Slider _music;
        private Toggle _fullscreen;
        private TextMeshProUGUI _musicLabel;

        /// <summary>The MainMenu canvas: a wheel with its default entries, an about and a settings panel.</summary>
        private void BuildMenu()
        {
            // The item prefab gets a Label text child before it is handed to WheelMenu as
            // itemPrefab, with Items as its container.
            var item = Build.Prefab("Item", typeof(WheelMenuItem));
            Build.Text("Label", item.transform);

            var canvas = Build.Object("MainMenuCanvas", null, typeof(Canvas));
            var screens = canvas.AddComponent<MainMenuScreens>();
            _wheel = Build.Object("Wheel", canvas.transform);
            var items = Build.Object("Items", _wheel.transform);
            _wheel.AddComponent<WheelMenu>().Set("itemsContainer", items.transform).Set("itemPrefab", item);

            _about = Build.Object("About", canvas.transform);
            _back = Build.Button("Back", _about.transform).gameObject.AddComponent<BackButton>();

            _settings = Build.Object("Settings", canvas.transform);
            _music = Build.Add<Slider>("Music", _settings.transform);
            _fullscreen = Build.Add<Toggle>("Fullscreen", _settings.transform);
            _musicLabel = Build.Text("MusicValue", _settings.transform);
            // The label is expected to show the slider value as a percentage, so 0.25 gives 25%.
            _settings.AddComponent<SettingsScreenUI>().Set("musicSlider", _music).Set("fullscreenToggle", _fullscreen)
                .Set("musicValueLabel", _musicLabel);

            // Only the two panels are handed to MainMenuScreens, yet the panel test expects the
            // wheel to hide and reappear as panels open and close.
            screens.Set("aboutPanel", _about).Set("settingsPanel", _settings);
        }

        /// <summary>
        /// Presses the keys in order and runs 40 frames after each, so a key is sent only after the
        /// menu has had those frames to handle the one before.
        /// </summary>
        private static void Choose(TestGame game, params string[] keys)
        {
            foreach (var key in keys)
            {
                game.Press(key);
                game.Frames(40);
            }
        }

        /// <summary>
        /// Passing an earlier game's DataPath makes the new game load that game's save.json and
        /// settings; the tests do this to check persistence.
        /// </summary>
        private TestGame Menu(string dataPath = null)
            => new TestGame(dataPath).Scene("MainMenu", BuildMenu).Boot("MainMenu");

        [Fact]
        public void WheelStartsNewGameContinuesOnlyWithASaveAndQuits()
        {
            using var game = Menu();
            game.Frames(2);
            // Traced from the assertions, the wheel starts on the new-game entry, one step down is
            // continue and one step up is quit. With no save yet, continue leaves the game in
            // MainMenuState.
            Choose(game, "down", "enter");
            Assert.True(game.Resolve<GameStateMachine>().IsIn<MainMenuState>());

            // This moves back up to the new-game entry. The raw save.json text is checked as well,
            // so the save must have reached disk, not only memory.
            Choose(game, "up", "enter");
            var save = game.Resolve<ISaveService>();
            Assert.True(save.HasProgress);
            Assert.True(game.Resolve<GameStateMachine>().IsIn<VillageState>());
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.Contains("\"HasStarted\": true", File.ReadAllText(Path.Combine(game.DataPath, "save.json")));
            // No save call follows, yet the second game reads 5 embers, so adding embers has to be
            // written out by itself.
            game.Resolve<IProgressService>().AddEmbers(5);

            // The first game is not disposed yet; both games live until the method returns.
            using var again = Menu(game.DataPath);
            again.Frames(2);
            // A fresh wheel starts on new game again, so up reaches quit. The game is still driven
            // afterwards: two steps down reach continue, which now finds the save.
            Choose(again, "up", "enter");
            Assert.True(Engine.QuitRequested);
            Choose(again, "down", "down", "enter");
            Assert.True(again.Resolve<GameStateMachine>().IsIn<VillageState>());
            Assert.Equal(5, again.Resolve<IProgressService>().Embers);
        }

        [Fact]
        public void PanelsOpenFromTheWheelAndCloseByEscapeOrBackButton()
        {
            using var game = Menu();
            game.Frames(2);
            Assert.False(_about.activeSelf);

            // Two steps up from the start open About, and escape closes it at once with no frames
            // in between.
            Choose(game, "up", "up", "enter");
            Assert.True(_about.activeSelf);
            Assert.False(_wheel.activeSelf);
            game.Press("escape");
            Assert.False(_about.activeSelf);
            Assert.True(_wheel.activeSelf);

            game.Frames(2);
            // The selection stays where it was, two steps up, so one more up reaches Settings. Had
            // it reset to the start, up would have hit quit.
            Choose(game, "up", "enter");
            Assert.True(_settings.activeSelf);
            // Switches to About directly while Settings is open, then fires the Back button's
            // onClick with no input or frames.
            Object.FindAnyObjectByType<MainMenuScreens>().ShowAbout();
            _back.GetComponent<Button>().onClick.Invoke();
            Assert.True(_wheel.activeSelf);
        }

        [Fact]
        public void SettingsChangeVolumeAndScreenAndAreReadBack()
        {
            string folder;
            // Unlike the first test, a using block disposes the first game before the second one
            // boots on its folder.
            using (var game = Menu())
            {
                folder = game.DataPath;
                Object.FindAnyObjectByType<MainMenuScreens>().ShowSettings();
                // These are the defaults before any change: music volume 0.7, shown as 70%.
                Assert.Equal(0.7f, _music.value, 3);
                Assert.Equal("70%", _musicLabel.text);

                // Setting the controls in code must reach the audio service, the label and
                // Screen.fullScreen with no frames run.
                _music.value = 0.25f;
                _fullscreen.isOn = false;
                Assert.Equal(0.25f, game.Resolve<IAudioService>().MusicVolume, 3);
                Assert.Equal("25%", _musicLabel.text);
                Assert.False(Screen.fullScreen);
            }

            using (var game = Menu(folder))
            {
                // This is checked before the panel opens, so the stored fullscreen choice is
                // applied at boot, not when Settings is shown.
                Assert.False(Screen.fullScreen);
                Object.FindAnyObjectByType<MainMenuScreens>().ShowSettings();
                Assert.Equal(0.25f, _music.value, 3);
                Assert.False(_fullscreen.isOn);
            }
        }

        [Fact]
        public void SaveKeepsProgressAndABrokenFileStartsFresh()
        {
            string folder;
            // There is no scene builder here; the progress and save services are used directly.
            using (var game = new TestGame().Boot("MainMenu"))
            {
                folder = game.DataPath;
                var progress = game.Resolve<IProgressService>();
                progress.AddEmbers(50);
                // Spending more than the 50 held fails and leaves 50, and spending 20 leaves 30. A
                // negative amount is refused, so 30 is what the next game must load.
                Assert.False(progress.TrySpend(60));
                Assert.True(progress.TrySpend(20));
                Assert.False(progress.TrySpend(-1));
                progress.MarkBossDefeated();
            }

            using (var game = new TestGame(folder).Boot("MainMenu"))
            {
                Assert.Equal(30, game.Resolve<IProgressService>().Embers);
                Assert.True(game.Resolve<IProgressService>().BossDefeated);
                // Resetting drops the embers back to 0 in the running game.
                game.Resolve<ISaveService>().ResetProgress();
                Assert.Equal(0, game.Resolve<IProgressService>().Embers);
            }

            // A save.json that cannot be parsed must not stop the boot: the game starts with fresh
            // progress and the default 0.7 music volume.
            File.WriteAllText(Path.Combine(folder, "save.json"), "{ not json");
            using (var game = new TestGame(folder).Boot("MainMenu"))
            {
                var data = game.Resolve<ISaveService>().Data;
                Assert.False(data.Progress.HasStarted);
                Assert.Equal(0.7f, game.Resolve<IAudioService>().MusicVolume, 3);
            }
        }
    }
}
