/*
 * Narrator contract. It speaks stock lines for each NarratorEvent or free text, and looks up an
 * event's line and voice clip. It raises events when lines are spoken, shown, dismissed or
 * interrupted, and takes mute requests per owner object.
 */
using System;
using Infrastructure.Configs;
using UnityEngine;

namespace Infrastructure.Services.Narrator
{
    /// <summary>
    /// Голос рассказчика — реплики по событиям.
    /// </summary>
    public interface INarrator
    {
        void Say(NarratorEvent e);
        /// <summary>
        /// The optional tag is the string that Dismiss, ReportShown and the Dismissed and Shown
        /// events work with.
        /// </summary>
        void SayText(string text, AudioClip voice = null, string hint = null, string tag = null);
        void SayOnce(NarratorEvent e);
        void Dismiss(string tag);

        event Action<string> Dismissed;
        
        void Interrupt();
        event Action Interrupted;

        void ReportShown(string tag);
        event Action<string> Shown;

        string Line(NarratorEvent e);
        AudioClip Voice(NarratorEvent e);
        
        /// <summary>Сколько секунд держится одна строка.</summary>
        float DisplaySeconds { get; }

        bool HasView { get; }
        
        void Mute(object owner);
        void Unmute(object owner);
        bool IsMuted { get; }

        /// <summary>Срабатывает, когда реплика прозвучала.</summary>
        event Action<NarratorLine> Spoke;
    }
}
