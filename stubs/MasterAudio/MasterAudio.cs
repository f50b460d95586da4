// Stand-in for Master Audio 3.x (the sound device): every call logs what would play, stop, fade or change volume; nothing sounds.
using System.Collections.Generic;
using UnityEngine;
using static System.FormattableString;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        public float crossFadeTime = 1f;

        // The scene's MasterAudio, or null if the scene has none.
        public static MasterAudio Instance { get { return FindObjectOfType<MasterAudio>(); } }

        public static PlaySoundResult PlaySound(string sType, float volume = 1f, float? pitch = null, float delay = 0f, string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
        {
            Engine.Trace(Invariant($"[sound] {sType} vol={volume}") + (pitch != null ? Invariant($" pitch={pitch}") : "") + (delay != 0f ? Invariant($" delay={delay}") : "") + (variationName != null ? " variation=" + variationName : ""));
            return new PlaySoundResult { ActingVariation = new SoundGroupVariation { sType = sType } };
        }

        public static void FadeOutAllOfSound(string sType, float fadeTime) { Engine.Trace(Invariant($"[sound] fade-out-all {sType} time={fadeTime}")); }
        public static void StopAllOfSound(string sType) { Engine.Trace("[sound] stop-all " + sType); }
        static readonly Dictionary<string, float> groupVolumes = new Dictionary<string, float>();
        public static void SetGroupVolume(string sType, float volumeLevel)
        {
            if (groupVolumes.TryGetValue(sType, out float v) && v == volumeLevel) return;
            groupVolumes[sType] = volumeLevel;
            Engine.Trace(Invariant($"[sound] group {sType} vol={volumeLevel}"));
        }
        public static void MuteEverything() { Engine.Trace("[sound] mute everything"); }
        public static void UnmuteEverything() { Engine.Trace("[sound] unmute everything"); }
        public static void StopPlaylist() { Engine.Trace("[sound] playlist stop"); }
        public static void FadePlaylistToVolume(float targetVolume, float fadeTime) { Engine.Trace(Invariant($"[sound] playlist vol={targetVolume} time={fadeTime}")); }

        public static void TriggerPlaylistClip(string clipName)
        {
            MasterAudio ma = Instance;
            Engine.Trace("[sound] playlist clip " + clipName + (ma != null ? Invariant($" crossfade={ma.crossFadeTime}") : ""));
        }
    }

    public class PlaySoundResult { public SoundGroupVariation ActingVariation; }

    // The voice a PlaySound call started.
    public class SoundGroupVariation
    {
        internal string sType;
        public void FadeOutNow(float fadeTime) { Engine.Trace(Invariant($"[sound] fade-out {sType} time={fadeTime}")); }
        public void Stop() { Engine.Trace("[sound] stop " + sType); }
    }

    public static class PersistentAudioSettings
    {
        /// <summary>
        /// These volumes live only in static fields for the running session and stay null until
        /// set; Master Audio's PersistentAudioSettings keeps them in PlayerPrefs across runs.
        /// </summary>
        static float? mixer, music;
        public static float? MixerVolume { get { return mixer; } set { mixer = value; Engine.Trace(Invariant($"[audio] mixer={value}")); } }
        public static float? MusicVolume { get { return music; } set { music = value; Engine.Trace(Invariant($"[audio] music={value}")); } }
    }
}
