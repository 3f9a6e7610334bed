/*
 * Checks the presentation side of the game: narrator lines and their fading, tutorial highlights,
 * comics, music and ambience, button click sounds, and the lighting and hit effects. Each test
 * adds configs or scene objects to a DungeonScene or TestGame before booting, then runs frames and
 * reads the resulting component state from the scene. Timings are counted in frames against config
 * seconds, so changing a duration in a config, or a frame count here, shifts which assertions
 * hold.
 */
using System.Linq;
using Core.Dungeon;
using Gameplay.Dungeon;
using Gameplay.Dungeon.Characters;
using Gameplay.Effects;
using Gameplay.UI;
using Infrastructure.Configs;
using Infrastructure.Services.Audio;
using Infrastructure.Services.Comics;
using Infrastructure.Services.Fade;
using Infrastructure.Services.Narrator;
using Infrastructure.StateMachine;
using Infrastructure.StateMachine.States;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace Game.Tests.Game
{
    public class PresentationTests
    {
        /// <summary>
        /// These are compared for exact equality with the narrator text, so they must match the
        /// lines the narrator config gives for the run start and the map intro.
        /// </summary>
        private const string RunStart = "«Очаг ещё тёплый. Это хорошо. Это ненадолго».";
        private const string MapLine = "«Каждый шаг по этим коридорам стоит огня. Подземелье берёт плату за дорогу».";

        /// <summary>
        /// Both look the view up on every read, so they follow whatever NarratorView is in the
        /// scene.
        /// </summary>
        private static TMP_Text NarratorText => Object.FindAnyObjectByType<NarratorView>().transform.Find("Text").GetComponent<TMP_Text>();
        private static float NarratorAlpha => Object.FindAnyObjectByType<NarratorView>().GetComponent<CanvasGroup>().alpha;

        [Fact]
        public void NarratorShowsALineForItsTimeSkipsOnClickSaysOnceAndIsMutedInPause()
        {
            var scene = new DungeonScene();
            scene.Game.Configs.Add(Build.Narrator());
            // The tutorial is off, so only narrator lines reach the view.
            scene.Game.Asset<TutorialConfig>().Enabled = false;
            using var game = scene.Boot().Game;
            // After 60 frames the run-start line is fully shown; 300 frames later it has faded to
            // alpha 0.
            game.Frames(60);
            Assert.Equal(RunStart, NarratorText.text);
            Assert.Equal(1f, NarratorAlpha);
            game.Frames(300);
            Assert.Equal(0f, NarratorAlpha);

            var narrator = game.Resolve<INarrator>();
            narrator.Say(NarratorEvent.Return);
            game.Frames(60);
            // A click during a line skips it, so 20 frames later the view is hidden.
            Object.FindAnyObjectByType<NarratorView>().Click();
            game.Frames(20);
            Assert.Equal(0f, NarratorAlpha);

            narrator.SayOnce(NarratorEvent.NewDepth);
            game.Frames(2);
            Assert.StartsWith("«Ниже ходы", NarratorText.text);
            game.Frames(400);
            // The second SayOnce for the same event shows nothing, so alpha stays at 0.
            narrator.SayOnce(NarratorEvent.NewDepth);
            game.Frames(60);
            Assert.Equal(0f, NarratorAlpha);

            narrator.Say(NarratorEvent.LowFlame);
            game.Frames(30);
            // Escape pauses, which mutes the narrator and hides the current line at once. A Say
            // while muted stays hidden.
            game.Press("escape");
            Assert.True(narrator.IsMuted);
            Assert.Equal(0f, NarratorAlpha);
            narrator.Say(NarratorEvent.Return);
            game.Frames(30);
            Assert.Equal(0f, NarratorAlpha);
        }

        [Fact]
        public void TutorialTipShowsOnceAndItsHighlightLightsWithItsLineUntilDoneOrTimeout()
        {
            var scene = new DungeonScene();
            scene.Game.Configs.Add(Build.Narrator());
            // The highlight lasts 3 seconds, which the test brackets as 180 frames: still lit at
            // 170 and off by 190 after the bar frame appears.
            scene.Game.Asset<TutorialConfig>().HighlightSeconds = 3f;
            // Adds a line for the flame bar tip, so that tip has narrator text to go with its
            // highlight.
            scene.Game.Asset<TutorialConfig>().Lines.Add(new TutorialConfig.Line { Tip = TutorialTip.FlameBar, Text = "«Пламя — это всё, что у тебя есть»." });
            GameObject mapFrame = null, barFrame = null;
            // Builds two highlights, each with a Frame child that the tutorial switches on and
            // off. The frames are captured for the assertions.
            scene.Game.Scene("Dungeon", () =>
            {
                var map = Build.Object("MapHighlight", null, typeof(TutorialHighlight));
                mapFrame = Build.Object("Frame", map.transform);
                map.GetComponent<TutorialHighlight>().Set("tip", TutorialTip.MapIntro).Set("frame", mapFrame);
                var bar = Build.Object("BarHighlight", null, typeof(TutorialHighlight));
                barFrame = Build.Object("Frame", bar.transform);
                bar.GetComponent<TutorialHighlight>().Set("tip", TutorialTip.FlameBar).Set("frame", barFrame);
            });
            // Only maps whose start room has a non-fight neighbour are accepted, because the test
            // later clicks such a room to finish the map tip.
            using var game = scene.Boot(r => r.Current.Neighbours.Any(n => n.Type != RoomType.Fight)).Game;
            var tutorial = game.Resolve<ITutorialService>();
            // The map tip is marked shown at boot, yet its frame stays off until its line is on
            // screen and one more frame has run.
            Assert.True(tutorial.WasShown(TutorialTip.MapIntro));
            Assert.False(mapFrame.activeSelf);
            Assert.True(game.FramesUntil(() => NarratorText.text == MapLine));
            game.Frames();
            Assert.True(mapFrame.activeSelf);
            Assert.True(tutorial.IsActive(TutorialTip.MapIntro));

            // Moving to that room completes the map tip and turns its frame off at once.
            scene.Click(scene.Run.Current.Neighbours.First(n => n.Type != RoomType.Fight));
            Assert.False(mapFrame.activeSelf);
            Assert.False(tutorial.IsActive(TutorialTip.MapIntro));

            Assert.True(game.FramesUntil(() => barFrame.activeSelf));
            game.Frames(170);
            Assert.True(barFrame.activeSelf);
            game.Frames(20);
            Assert.False(barFrame.activeSelf);
            // Showing a tip that was already shown does not replay its line.
            tutorial.Show(TutorialTip.MapIntro);
            game.Frames(120);
            Assert.NotEqual(MapLine, NarratorText.text);
        }

        [Fact]
        public void ComicShowsFramesAdvancesByKeyAndClickThenClosesThroughTheFade()
        {
            var game = new TestGame();
            game.Configs.Add(Build.Comics(3));
            game.Config.FaderPrefab = Build.Prefab("Fader", typeof(ScreenFaderView)).GetComponent<ScreenFaderView>();
            using (game.Boot("MainMenu"))
            {
                // MenuActionHandler comes from the scene's container, not from game.Resolve.
                // Starting a new game plays the comic first.
                Object.FindAnyObjectByType<SceneContext>().Container.Resolve<MenuActionHandler>().Execute(MenuAction.NewGame);
                var service = game.Resolve<IComicService>();
                Assert.True(service.IsPlaying);
                Assert.True(game.Resolve<INarrator>().IsMuted);
                var page = Object.FindAnyObjectByType<ComicPlayer>().transform.Find("Page");
                game.Frames();
                Assert.Equal(1, page.childCount);

                // With a fade, two presses advance only one page; the no-fade test below advances
                // on a single press.
                game.Press("enter");
                game.Press("enter");
                Assert.Equal(2, page.childCount);
                game.Frames(60);
                Object.FindAnyObjectByType<ComicPlayer>().Click();
                Assert.Equal(3, page.childCount);
                // Escape closes the comic, but the state stays MainMenuState until the fade
                // finishes. After 20 frames the comic is still playing and the fader is busy;
                // after 60 more the player is gone, the narrator is unmuted and the game is in
                // VillageState.
                game.Press("escape");
                Assert.True(game.Resolve<GameStateMachine>().IsIn<MainMenuState>());

                game.Frames(20);
                Assert.True(service.IsPlaying);
                Assert.True(game.Resolve<IScreenFader>().IsBusy);
                game.Frames(60);
                Assert.False(service.IsPlaying);
                Assert.Null(Object.FindAnyObjectByType<ComicPlayer>());
                Assert.False(game.Resolve<INarrator>().IsMuted);
                Assert.True(game.Resolve<GameStateMachine>().IsIn<VillageState>());
            }
        }

        [Fact]
        public void ComicWithoutFadeAdvancesOnOnePressAndByItself()
        {
            var game = new TestGame();
            var config = Build.Comics(3);
            // With no fade and one second per page, a single press advances the page, and 70
            // frames are enough for the next page to come by itself.
            foreach (var comic in config.Comics) { comic.FadeSeconds = 0f; comic.SecondsPerFrame = 1f; }
            game.Configs.Add(config);
            using (game.Boot("MainMenu"))
            {
                game.Resolve<IComicService>().Play(ComicId.Intro, null);
                var page = Object.FindAnyObjectByType<ComicPlayer>().transform.Find("Page");
                game.Press("enter");
                Assert.Equal(2, page.childCount);
                game.Frames(70);
                Assert.Equal(3, page.childCount);
            }
        }

        /// <summary>
        /// Picks the playing sources whose clip name starts with the prefix, relying on the names
        /// that Sounds.Config gives.
        /// </summary>
        private static AudioSource[] Playing(string prefix)
            => Sounds.Sources.Where(s => s.isPlaying && s.clip.name.StartsWith(prefix)).ToArray();

        [Fact]
        public void MusicAndAmbienceFollowTheStateAndVolumesReachTheSources()
        {
            var scene = new DungeonScene();
            scene.Game.Configs.Add(Sounds.Config());
            using var game = scene.Boot(RoomType.Fight).Game;
            // The 40 frames cover the 0.5-second fades that Sounds.Config sets.
            game.Frames(40);
            Assert.Equal("Music.Dungeon", Playing("Music.").Single().clip.name);
            // The dungeon plays two ambiences at once. They are sorted so the check does not
            // depend on source order.
            Assert.Equal(new[] { "Ambience.Dungeon", "Ambience.HeartFlame" }, Playing("Ambience.").Select(s => s.clip.name).OrderBy(n => n));

            scene.Click(scene.Neighbour(RoomType.Fight));
            game.Frames(40);
            Assert.Equal("Music.Fight", Playing("Music.").Single().clip.name);

            game.Resolve<GameStateMachine>().Enter<VillageState>();
            game.Frames(40);
            Assert.Equal("Music.Village", Playing("Music.").Single().clip.name);
            Assert.Equal("Ambience.Village", Playing("Ambience.").Single().clip.name);
            // 0.7 is the default music volume, the same value the menu tests see.
            Assert.Equal(0.7f, Playing("Music.").Single().volume, 3);

            var audio = game.Resolve<IAudioService>();
            // Volume changes reach the playing sources with no frames run, and the ambience
            // follows SfxVolume.
            audio.MusicVolume = 0.5f;
            audio.SfxVolume = 0.4f;
            Assert.Equal(0.5f, Playing("Music.").Single().volume, 3);
            Assert.Equal(0.4f, Playing("Ambience.").Single().volume, 3);

            var voice = new AudioClip { name = "Voice" };
            audio.PlayVoice(voice);
            var source = Sounds.Sources.Single(s => s.clip == voice);
            Assert.True(source.isPlaying);
            // The voice fades over 0.25 seconds: it is lowered after 5 frames, stopped after 25,
            // and its volume is set back to 1.
            audio.FadeOutVoice(0.25f);
            game.Frames(5);
            Assert.True(source.volume < 1f);
            game.Frames(20);
            Assert.False(source.isPlaying);
            Assert.Equal(1f, source.volume);
        }

        [Fact]
        public void ClicksOnButtonsSoundUnlessTheButtonHasItsOwnSound()
        {
            var game = new TestGame();
            game.Configs.Add(Sounds.Config());
            Button plain = null, own = null;
            game.Scene("Game", () =>
            {
                Build.Object("EventSystem", null, typeof(EventSystem));
                plain = Build.Add<Image>("Plain", null).gameObject.AddComponent<Button>();
                own = Build.Add<Image>("Own", null).gameObject.AddComponent<Button>();
                // The two buttons are moved apart so a click on one cannot land on the other.
                own.transform.position = new Vector3(500f, 0f);
                // This button is marked as having its own click sound, so the shared ButtonClick
                // and Denied sounds are not played for it.
                OwnClickSound.Mark(own, false);
            });
            using (game.Boot("Game"))
            {
                // Moves the mouse, presses the left button and runs one frame so the event system
                // handles the click.
                void ClickAt(Vector3 at)
                {
                    Mouse.current.position.Set(at);
                    Mouse.current.leftButton.Press();
                    game.Frames();
                }

                ClickAt(plain.transform.position);
                Assert.Equal("ButtonClick", Sounds.LastSfx());
                plain.interactable = false;
                ClickAt(plain.transform.position);
                // A disabled button gives the Denied sound instead of the click.
                Assert.Equal("Denied", Sounds.LastSfx());
                own.interactable = false;
                ClickAt(own.transform.position);
                ClickAt(new Vector3(-900f, 0f));
                // Nothing is read between the last two clicks, so this one null check covers both
                // the disabled own-sound button and the empty spot.
                Assert.Null(Sounds.LastSfx());
            }
        }

        [Fact]
        public void LightsFollowTheFlameAndTheVillageAndCombatShowsNumbersSparksAndShake()
        {
            var scene = new DungeonScene();
            scene.Game.Scene("Dungeon", () => Build.Object("FlameLighting", null, typeof(FlameLighting)));
            // The high corridor cost makes the move into the fight room take 50 flame, and the
            // dimmer lights below follow that drop.
            scene.Balance.CorridorCost = 50;
            scene.Game.Asset<LightingConfig>().Bloom = true;
            var hero = scene.Game.Asset<HeroConfig>().Prefab;
            // The hero prefab and the first enemy prefab get the children the effects act on: a
            // Light2D and a gray Body sprite.
            Build.Object("Light", hero.transform, typeof(Light2D));
            Build.Add<SpriteRenderer>("Body", scene.Game.Asset<EncounterTable>().Depths.Single().Groups.Single().Enemies[0].Prefab.transform).color = Color.gray;
            using var game = scene.Boot(r => r.Current.Neighbours.Any(n => n.Type == RoomType.Fight)).Game;
            game.Frames(120);
            var global = Object.FindObjectsByType<Light2D>(FindObjectsSortMode.None).Single(l => l.lightType == Light2D.LightType.Global);
            var heroLight = Object.FindAnyObjectByType<HeroView>().GetComponentInChildren<Light2D>();
            // Before the move, the global light is 0.35, the hero light radius is 8 to 10, and
            // bloom is 1.2 with post-processing on.
            Assert.Equal(0.35f, global.intensity, 2);
            Assert.InRange(heroLight.pointLightOuterRadius, 8f, 10f);
            Assert.Equal(1.2f, Object.FindAnyObjectByType<Volume>().profile.components.OfType<Bloom>().Single().intensity.value);
            Assert.True(Camera.main.GetComponent<UniversalAdditionalCameraData>().renderPostProcessing);

            scene.Click(scene.Neighbour(RoomType.Fight));
            game.Frames(180);
            // After paying for the move the lights are lower: 0.19 global, and a hero radius of
            // 4.5 to 6.
            Assert.Equal(0.19f, global.intensity, 2);
            Assert.InRange(heroLight.pointLightOuterRadius, 4.5f, 6f);

            var camera = Camera.main.transform;
            scene.Press("1", 1);
            var hit = Object.FindObjectsByType<EnemyView>(FindObjectsSortMode.None).Single(e => e.Model.Hp < e.Model.Definition.MaxHp);
            var body = hit.transform.Find("Body");
            // The hit enemy's Body is displaced right after the attack, before PlayHit is called
            // by hand.
            Assert.NotEqual(Vector3.zero, body.localPosition);
            hit.PlayHit();
            var number = Object.FindObjectsByType<FloatingNumber>(FindObjectsSortMode.None).Single();
            // The number text uses the minus sign character, not a hyphen.
            Assert.Equal("−10", number.GetComponent<TMP_Text>().text);
            Assert.NotNull(Object.FindAnyObjectByType<ParticleSystem>());
            var numberY = number.transform.position.y;
            game.Frames(30);
            // Over 30 frames the number rises and starts to fade.
            Assert.True(number.transform.position.y > numberY);
            Assert.True(number.GetComponent<TMP_Text>().color.a < 1f);
            game.Frames(20);
            Assert.NotEqual(Vector3.zero, camera.localPosition);
            game.Frames(60);
            // This compares with == rather than Assert.Null, because Unity's equality treats a
            // destroyed object as null.
            Assert.True(number == null);
            Assert.Equal(Vector3.zero, camera.localPosition);
            // Once the effects end, the body returns to its own color and position and the camera
            // stops shaking.
            Assert.Equal(Color.gray, body.GetComponent<SpriteRenderer>().color);
            Assert.Equal(Vector3.zero, body.localPosition);
        }

        [Fact]
        public void VillageLightsBrightenAfterTheBossAndGlowLightsFlicker()
        {
            var game = new TestGame();
            FlickerLight2D hearth = null;
            GlowLight glow = null;
            game.Scene("Game", () =>
            {
                hearth = Build.Object("HearthLight", null, typeof(FlickerLight2D)).GetComponent<FlickerLight2D>();
                Build.Object("Lighting", null, typeof(Gameplay.Village.VillageLighting)).GetComponent<Gameplay.Village.VillageLighting>().Set("hearthLight", hearth);
                glow = Build.Object("Torch", null, typeof(GlowLight)).GetComponent<GlowLight>();
            });
            using (game.Boot("Game"))
            {
                game.Frames();
                var global = Object.FindObjectsByType<Light2D>(FindObjectsSortMode.None).Single(l => l.lightType == Light2D.LightType.Global);
                // The global light is 0.25 before the boss is beaten. After MarkBossDefeated it
                // rises over time: between 0.3 and 0.4 at 60 frames, and 0.55 by 260 frames, with
                // the hearth target at 1.5.
                Assert.Equal(0.25f, global.intensity, 3);
                game.Resolve<Infrastructure.Services.Progress.IProgressService>().MarkBossDefeated();
                game.Frames(60);
                Assert.InRange(global.intensity, 0.3f, 0.4f);
                game.Frames(200);
                Assert.Equal(0.55f, global.intensity, 3);
                Assert.Equal(1.5f, hearth.TargetLevel);

                // Takes ten samples 6 frames apart; more than five distinct intensities shows the
                // glow light keeps changing.
                var intensities = Enumerable.Range(0, 10).Select(_ => { game.Frames(6); return glow.Light.intensity; }).Distinct().Count();
                Assert.True(intensities > 5);
            }
        }
    }
}
