using System;
using UnityEngine;

namespace Infrastructure.Services.Audio
{
    /// <summary>
    /// Всё, что звучит в игре.
    /// </summary>
    public interface IAudioService
    {
        void Play(Sfx sound);
        /// <summary>
        /// Один звук за раз: новый обрывает предыдущий.
        /// </summary>
        void PlayExclusive(Sfx sound);
        /// <summary>
        /// Voice has its own channel and its own volume, separate from music and effects.
        /// </summary>
        void PlayVoice(AudioClip clip);
        void StopVoice();
        /// <summary>
        /// Плавно приглушает голос и только потом останавливает, а не обрывает на полуслове.
        /// </summary>
        void FadeOutVoice(float seconds = 0.25f);
        /// <summary>
        /// Music is chosen by an enum here. The overload below takes a clip directly.
        /// </summary>
        void PlayMusic(Music music);
        
        /// <summary>Включает или выключает непрерывный атмосферный слой.</summary>
        void SetAmbience(Ambience ambience, bool on);

        /// <summary>Включает ровно эти слои и выключает остальные.</summary>
        void SetAmbienceOnly(params Ambience[] active);

        /// <summary>Громкость музыки, эффектов и голоса.</summary>
        float MusicVolume { get; set; }
        float SfxVolume { get; set; }
        float VoiceVolume { get; set; }

        /// <summary>Срабатывает, когда меняется одна из громкостей.</summary>
        event Action VolumeChanged;

        /// <summary>
        /// The clip overload loops by default, the same as background music.
        /// </summary>
        void PlayMusic(AudioClip clip, bool loop = true);
        void StopMusic();
        /// <summary>
        /// volumeScale multiplies the clip's volume. The default of 1 plays it unchanged.
        /// </summary>
        void PlaySfx(AudioClip clip, float volumeScale = 1f);
    }

    /// <summary>
    /// Какая музыка где играет.
    /// </summary>
    public enum Music
    {
        Menu,
        Village,
        Dungeon,
        Fight,
        BossFight,
        Rest
    }
    
    
    /// <summary>
    /// Короткие звуковые эффекты.
    /// </summary>
    public enum Sfx
    {
        /// <summary>
        /// Member order sets the integer values, so reordering changes any value stored as a
        /// number.
        /// </summary>
        ButtonClick,
        Denied,
        HearthClick,
        UpgradeBought,
        RunResult,
        CorridorSteps,
        ChestOpen,
        TrapTriggered,
        RestFire,
        StairsSteps,
        HeroStrike,
        HeroPowerStrike,
        HeroDefend,
        HeroSkill,
        HeroDamaged,
        EnemyAttack,
        EnemySteal,
        EnemyCharge,
        EnemyHeavyAttack,
        EnemyDeath,
        HeroDied,
        BossDefeated
    }
    
    /// <summary>
    /// Атмосферные слои — долгие непрерывные, а не короткие SFX.
    /// </summary>
    public enum Ambience
    {
        /// <summary>
        /// Member order sets the integer values, so reordering changes any value stored as a
        /// number.
        /// </summary>
        HeartFlame,
        LowFlame,
        Dungeon,
        Village
    }
}
