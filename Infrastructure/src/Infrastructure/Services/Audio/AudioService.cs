/*
 * Plays all game audio through sources on one persistent object created in Initialize. These are
 * two crossfading music layers, a shared one-shot effects source, an exclusive source that cuts
 * off its previous sound, a single voice source, and one looping source per ambience created on
 * demand. Volume settings come from save data, where negative stored values mean the game config
 * default; every change is saved and pushed to live sources. Fades run as coroutines on the
 * AudioRunner in unscaled time. Initialize must run before the play methods, which use sources
 * without null checks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Configs;
using Infrastructure.Services.SaveLoad;
using UnityEngine;
using Zenject;

namespace Infrastructure.Services.Audio
{
    public class AudioService : IAudioService, IInitializable
    {
        private readonly ISaveService _saveService;
        private readonly GameConfig _config;
        private readonly AudioConfig _audio;

        private AudioRunner _runner;

        private AudioSource _musicA;          // активный слой
        private AudioSource _musicB;          // фейдящий слой (старая музыка)
        private AudioSource _sfx;
        private AudioSource _exclusive;       // только один звук одновременно
        private AudioSource _voice;           // один голос

        /// <summary>
        /// Per-track multiplier from the music config entry, applied on top of MusicVolume; raw
        /// clips and stops use 1.
        /// </summary>
        private float _musicEntryVolume     = 1f;
        private Coroutine _musicFade;
        /// <summary>
        /// Remembers the last Music id requested so repeating it is a no-op; cleared whenever a raw
        /// clip is played or music is stopped.
        /// </summary>
        private bool _hasMusicId;
        private Music _currentMusic;
        private Coroutine _voiceFade;

        /// <summary>
        /// Ambience sources are created lazily and kept, so switching an ambience off and on again
        /// reuses its source.
        /// </summary>
        private readonly Dictionary<Ambience, AudioSource> _loops = new();
        private readonly Dictionary<Ambience, Coroutine> _loopFades = new();
        /// <summary>
        /// Holds ambiences switched on, including ones whose entry has no clip, so SetAmbience can
        /// tell a repeated request from a change.
        /// </summary>
        private readonly HashSet<Ambience> _activeLoops = new();

        public event System.Action VolumeChanged;

        public AudioService(ISaveService saveService, GameConfig config, AudioConfig audio)
        {
            _saveService = saveService;
            _config = config;
            _audio = audio;
        }

        public float MusicVolume
        {
            // Stored values below zero mean unset: a saved -1 resolves to DefaultMusicVolume,
            // while a saved 0.4 stays 0.4.
            get => Resolve(_saveService.Data.Settings.MusicVolume, _config.DefaultMusicVolume);
            set
            {
                // Clamped before storing, so 1.3 is saved as 1. Each assignment also calls Save
                // and raises VolumeChanged.
                _saveService.Data.Settings.MusicVolume = Mathf.Clamp01(value);
                ApplyVolumes();
                _saveService.Save();
                VolumeChanged?.Invoke();
            }
        }

        public float SfxVolume
        {
            get => Resolve(_saveService.Data.Settings.SfxVolume, _config.DefaultSfxVolume);
            set
            {
                _saveService.Data.Settings.SfxVolume = Mathf.Clamp01(value);
                ApplyVolumes();
                _saveService.Save();
                VolumeChanged?.Invoke();
            }
        }

        public float VoiceVolume
        {
            get => Resolve(_saveService.Data.Settings.VoiceVolume, _config.DefaultVoiceVolume);
            set
            {
                _saveService.Data.Settings.VoiceVolume = Mathf.Clamp01(value);
                ApplyVolumes();
                _saveService.Save();
                VolumeChanged?.Invoke();
            }
        }

        public void Initialize()
        {
            // DontDestroyOnLoad keeps the sources and any running fades alive across scene loads.
            GameObject root = new("[AudioService]");
            Object.DontDestroyOnLoad(root);

            _runner = root.AddComponent<AudioRunner>();
            _musicA = CreateSource(root, loop: true);
            _musicB = CreateSource(root, loop: true);
            _sfx = CreateSource(root, loop: false);
            _exclusive = CreateSource(root, loop: false);
            _voice = CreateSource(root, loop: false);

            // Global button click sounds are handled by a component on the same root, wired to
            // this service.
            root.AddComponent<UiClickSounds>().Init(this);
            ApplyVolumes();
        }

        public void Play(Sfx sfx)
        {
            AudioConfig.SfxEntry entry = _audio.Get(sfx);
            if (entry == null || entry.Clips == null)
                return;

            // Null slots in the clip array are skipped and one of the remaining clips is chosen at
            // random; an entry with none plays nothing.
            AudioClip[] clips = entry.Clips.Where(c => c != null).ToArray();
            if (clips.Length == 0)
                return;

            // PlayOneShot does not interrupt the source, so effects overlap. The entry volume
            // scales the source volume, which ApplyVolumes keeps at SfxVolume.
            _sfx.PlayOneShot(clips[Random.Range(0, clips.Length)], entry.Volume);
        }

        public void PlayExclusive(Sfx sfx)
        {
            AudioConfig.SfxEntry entry = _audio.Get(sfx);
            AudioClip[] clips = entry?.Clips?.Where(c => c != null).ToArray();
            if (clips == null || clips.Length == 0)
                return;

            // Stopping first makes a new call cut off the previous exclusive sound. Its volume is
            // computed here from SfxVolume and the entry.
            _exclusive.Stop();
            _exclusive.clip = clips[Random.Range(0, clips.Length)];
            _exclusive.volume = SfxVolume * entry.Volume;
            _exclusive.Play();
        }

        public void PlayVoice(AudioClip clip)
        {
            if (clip == null || _voice == null)
                return;

            // A running fade is cancelled and its volume restored before the new clip starts, so
            // the new line is not faded.
            StopVoiceFade();
            _voice.Stop();
            _voice.clip = clip;
            _voice.volume = VoiceVolume;
            _voice.Play();
        }

        public void StopVoice()
        {
            StopVoiceFade();
            if (_voice != null)
                _voice.Stop();
        }

        public void FadeOutVoice(float seconds = 0.25f)
        {
            if (_voice == null || !_voice.isPlaying)
                return;

            StopVoiceFade();
            _voiceFade = _runner.StartCoroutine(FadeVoiceRoutine(seconds));
        }

        /// <summary>
        /// Runs in unscaled time, so it still completes while the game is paused. With seconds at
        /// zero the loop is skipped and the voice stops at once; the volume is then reset to
        /// VoiceVolume.
        /// </summary>
        private IEnumerator FadeVoiceRoutine(float seconds)
        {
            float start = _voice.volume;
            for (float t = 0f; t < seconds; t += Time.unscaledDeltaTime)
            {
                _voice.volume = Mathf.Lerp(start, 0f, t / seconds);
                yield return null;
            }
            _voice.Stop();
            _voice.volume = VoiceVolume;
            _voiceFade = null;
        }

        private void StopVoiceFade()
        {
            // Stopping a fade midway would leave the voice at a partial volume, so it is reset to
            // VoiceVolume.
            if (_voiceFade == null)
                return;

            _runner.StopCoroutine(_voiceFade);
            _voiceFade = null;
            if (_voice != null)
                _voice.volume = VoiceVolume;
        }

        public void PlaySfx(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null)
                _sfx.PlayOneShot(clip, volumeScale);
        }

        public void PlayMusic(Music music)
        {
            // Requesting the current track again keeps it playing instead of restarting it. A
            // missing config entry crossfades to silence.
            if (_hasMusicId && _currentMusic == music)
                return;

            _hasMusicId = true;
            _currentMusic = music;

            AudioConfig.MusicEntry entry = _audio.Get(music);
            CrossfadeTo(entry?.Clip, entry?.Volume ?? 1f, loop: true);
        }

        public void PlayMusic(AudioClip clip, bool loop = true)
        {
            // Because && binds tighter than ||, this returns either for a null clip or for the
            // clip already playing on the active layer.
            if (clip == null || _musicA.clip == clip && _musicA.isPlaying)
                return;

            _hasMusicId = false;
            CrossfadeTo(clip, 1f, loop);
        }

        public void StopMusic()
        {
            _hasMusicId = false;
            // Crossfading to a null clip fades the current music out without starting anything.
            CrossfadeTo(null, 1f, true);
        }

        /// <summary>
        /// Cancels any running fade and swaps the layers so the current music becomes the outgoing
        /// layer. The new clip then starts on the other source at zero volume. The outgoing fade
        /// starts from that layer's present volume, so interrupting a crossfade continues from
        /// wherever it stood.
        /// </summary>
        private void CrossfadeTo(AudioClip clip, float entryVolume, bool loop)
        {
            if (_musicFade != null)
                _runner.StopCoroutine(_musicFade);

            (_musicA, _musicB) = (_musicB, _musicA);

            _musicEntryVolume = entryVolume;

            // This source was the previous outgoing layer, so stopping it cuts off any music still
            // fading out on it.
            _musicA.Stop();
            _musicA.clip = clip;
            _musicA.loop = loop;
            _musicA.volume = 0f;
            if (clip != null)
                _musicA.Play();

            _musicFade = _runner.StartCoroutine(FadeMusic(_musicA, _musicB, _musicB.volume));
        }

        /// <summary>
        /// Example: with a 2 second fade, MusicVolume 0.8 and entry volume 0.5, at t = 1 the
        /// incoming layer is at 0.2, and an outgoing layer that started at 0.4 is at 0.2.
        /// MusicVolume is read each frame, so slider changes apply during the fade.
        /// </summary>
        private IEnumerator FadeMusic(AudioSource incoming, AudioSource outgoing, float outgoingStart)
        {
            float duration = _audio.MusicFadeSeconds;
            for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
            {
                float k = t / duration;
                incoming.volume = MusicVolume * _musicEntryVolume * k;
                outgoing.volume = outgoingStart * (1f - k);
                yield return null;
            }

            // Final volumes are set after the loop so they are exact even when the duration is
            // zero and the loop never runs.
            incoming.volume = MusicVolume * _musicEntryVolume;
            outgoing.Stop();
            outgoing.volume = 0f;
            _musicFade = null;
        }

        /// <summary>
        /// Every Ambience value not listed is switched off, so calling with no arguments silences
        /// all ambience.
        /// </summary>
        public void SetAmbienceOnly(params Ambience[] active)
        {
            foreach (Ambience entry in System.Enum.GetValues(typeof(Ambience)))
                SetAmbience(entry, active.Contains(entry));
        }

        public void SetAmbience(Ambience ambience, bool on)
        {
            // Repeating the current state does nothing, so a playing loop is not faded again.
            if (on == _activeLoops.Contains(ambience))
                return;

            AudioConfig.AmbienceEntry entry = _audio.Get(ambience);

            if (on)
            {
                _activeLoops.Add(ambience);
                // The ambience still counts as active without a clip, so a later switch-off is
                // treated as a change.
                if (entry == null || entry.Clip == null)
                    return;

                AudioSource source = LoopSource(ambience);
                // A source still fading out with the same clip keeps playing and is faded back up
                // from its current volume instead of restarting.
                if (source.clip != entry.Clip || !source.isPlaying)
                {
                    source.clip = entry.Clip;
                    source.volume = 0f;
                    source.Play();
                }

                // Ambience loudness follows the SFX volume setting, scaled by the entry's own
                // volume.
                FadeLoop(ambience, source, SfxVolume * entry.Volume);
            }
            else
            {
                _activeLoops.Remove(ambience);
                // There is nothing to fade if this ambience never had a source.
                if (_loops.TryGetValue(ambience, out AudioSource source))
                    FadeLoop(ambience, source, 0f);
            }
        }

        private AudioSource LoopSource(Ambience ambience)
        {
            if (!_loops.TryGetValue(ambience, out AudioSource source))
            {
                source = CreateSource(_runner.gameObject, loop: true);
                _loops[ambience] = source;
            }
            return source;
        }

        private void FadeLoop(Ambience ambience, AudioSource source, float target)
        {
            // Only one fade per ambience runs at a time; a new target replaces the old fade.
            if (_loopFades.TryGetValue(ambience, out Coroutine running) && running != null)
                _runner.StopCoroutine(running);

            _loopFades[ambience] = _runner.StartCoroutine(FadeLoopRoutine(source, target));
        }

        /// <summary>
        /// Starts from the source's current volume, so a reversed fade continues from where the
        /// last one stopped. A zero target stops the source at the end.
        /// </summary>
        private IEnumerator FadeLoopRoutine(AudioSource source, float target)
        {
            float start = source.volume;
            float duration = _audio.AmbienceFadeSeconds;
            for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
            {
                source.volume = Mathf.Lerp(start, target, t / duration);
                yield return null;
            }

            source.volume = target;
            if (target <= 0f)
                source.Stop();
        }

        private void ApplyVolumes()
        {
            // Before Initialize no sources exist, so volume setters only store the value.
            if (_sfx == null)
                return;

            _sfx.volume = SfxVolume;
            if (_voice != null)
                _voice.volume = VoiceVolume;

            // During a crossfade, FadeMusic reads MusicVolume every frame, so both layers are left
            // to it.
            if (_musicFade == null)
            {
                _musicA.volume = MusicVolume * _musicEntryVolume;
                _musicB.volume = 0f;
            }

            foreach (KeyValuePair<Ambience, AudioSource> pair in _loops)
            {
                AudioConfig.AmbienceEntry entry = _audio.Get(pair.Key);
                // Inactive loops are left to their fade-out. An active loop still fading in stops
                // its fade, which would otherwise end at the old volume.
                if (_activeLoops.Contains(pair.Key) && entry != null)
                {
                    if (_loopFades.TryGetValue(pair.Key, out Coroutine running) && running != null)
                        _runner.StopCoroutine(running);
                    pair.Value.volume = SfxVolume * entry.Volume;
                }
            }
        }

        /// <summary>
        /// playOnAwake is disabled so sources stay silent until a play call.
        /// </summary>
        private static AudioSource CreateSource(GameObject root, bool loop)
        {
            AudioSource source = root.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.loop = loop;
            return source;
        }

        private static float Resolve(float saved, float fallback) => saved < 0f ? fallback : saved;
    }
}
