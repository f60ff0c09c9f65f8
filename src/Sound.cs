/*
 * Builds two short bell-like cues one sample at a time the first time they are asked for, keeps
 * them, and plays them or the Christmas bells through one of two outputs. Jingle, Ding and Between
 * each pick a clip and a base volume and pass them to Play. Play scales the volume by the
 * configured setting, then either places one reused 3D source at the map screen or falls back to
 * the HUD's UI audio. Note sums partial tones into a float buffer, and Finish normalises it, fades
 * its end and wraps it in a clip. The play counters rise only when Play reports that something
 * actually played.
 */
using UnityEngine;

namespace CrewAwards;

/// <summary>The jingle and the ding. Generated in code because a mod zip has no asset pipeline, so this is built the
/// moment somebody hears it and kept. No external file and no user-supplied sound to be DMCA'd for.
/// </summary>
/// <remarks>Where it is heard. From the monitor, a 3D source of its own at the map screen, in the ship speaker's mixer
/// group; otherwise the game's UI audio (HUDManager.UIAudio), through the public PlayOneShot(AudioClip,float)
/// overload, heard by this player alone.
/// Volume stays a separate knob: the game's audio settings are for the game's sounds, not for this mod's.
/// </remarks>
internal static class Sound
{
    private const int Rate = 44100;

    /// <summary>
    /// Unity's object test also treats a destroyed clip as missing, so such a clip is generated
    /// again on its next use.
    /// </summary>
    internal static AudioClip JingleClip => _jingle ? _jingle : _jingle = MakeJingle();
    internal static AudioClip DingClip => _ding ? _ding : _ding = MakeDing();

    private static AudioClip _jingle;
    private static AudioClip _ding;
    private static AudioSource _src;

    // For the log only. A test that fired thirty jingles looks identical to one that fired one unless you count.
    internal static int JinglesPlayed;
    internal static int DingsPlayed;
    internal static int BellsPlayed;

    internal static void Jingle(bool fromMonitor) { if (Play(JingleClip, fromMonitor, .80f)) JinglesPlayed++; }
    internal static void Ding(bool fromMonitor) { if (Play(DingClip, fromMonitor, .55f)) DingsPlayed++; }

    /// <summary>The between-days cue. Sleigh bells when the Christmas switch is on and they are ready, the ding
    /// otherwise.</summary>
    internal static void Between(bool fromMonitor)
    {
        // Reading Xmas.BellsClip starts the bell worker if needed and stays null until the samples
        // become a clip, so the first between-days cues after switching on can still be dings.
        AudioClip bells = Xmas.On ? Xmas.BellsClip : null;
        if (bells == null) { Ding(fromMonitor); return; } // off, or still being made
        if (Play(bells, fromMonitor, .50f)) BellsPlayed++;
    }

    // From the monitor: a 3D source at the map screen, in the ship speaker's mixer group. Otherwise the UI audio,
    // for the local player alone. Either may have nothing to play through.
    private static bool Play(AudioClip clip, bool fromMonitor, float vol)
    {
        // The setting multiplies each cue's base level: the jingle at .80 with a setting of .5
        // plays at .40. A setting of zero plays nothing and counts nothing.
        var level = vol * Plugin.SoundVolume.Value;
        if (level <= 0 || clip == null) return false;

        var s = StartOfRound.Instance;
        var map = s != null ? s.mapScreen : null;
        if (fromMonitor && map != null && map.mesh != null)
        {
            // One source is made and kept. Because it is parented to the screen, it is destroyed
            // with the screen, and Unity's null check then makes the next call build a fresh one.
            if (_src == null)
            {
                _src = new GameObject("CrewAwards.Sound").AddComponent<AudioSource>();
                _src.playOnAwake = false;
                _src.spatialBlend = 1f;  // the player is standing in front of it, so the ears apply
                _src.rolloffMode = AudioRolloffMode.Linear; // its own source, no curve inherited from a sound we copied
                _src.minDistance = 4f;
                _src.maxDistance = 30f;
                _src.dopplerLevel = 0;   // a walking player is not moving fast enough for it to be said
            }
            if (s.speakerAudioSource != null)
                _src.outputAudioMixerGroup = s.speakerAudioSource.outputAudioMixerGroup; // same group as the ship intercom, so the two are turned down together
            // Re-parented on every call, since the current screen may not be the one the source
            // was last on. The explicit position that follows puts it at the middle of the screen.
            _src.transform.SetParent(map.mesh.transform, false); // the screen
            _src.transform.position = map.mesh.bounds.center; // center, not the origin pivot
            _src.PlayOneShot(clip, level);
            return true;
        }

        // UI audio: on it the sound plays for this player and nobody else.
        var h = HUDManager.Instance;
        if (h == null || h.UIAudio == null) return false; // unplayed: counting this one would make the log claim it was heard
        h.UIAudio.PlayOneShot(clip, level);
        return true;
    }

    // A note: a sine with a little of its overtones (which is what makes it sound like a bell and not a tone), a fast
    // attack and an exponential decay. Summed into the buffer from `start`.
    private static void Note(float[] buf, float start, float freq, float len, float amp, float decay)
    {
        // Start and length are given in seconds and turned into sample indices. The loop also
        // stops at the buffer's end, so a note that runs past it is cut short rather than written
        // out of range.
        int i0 = (int)(start * Rate);
        int n = (int)(len * Rate);
        for (int i = 0; i < n && i0 + i < buf.Length; i++)
        {
            float t = i / (float)Rate;
            // A 6 ms linear attack times an exponential decay: with a decay of 7, the level is
            // down to about 6 percent after 0.4 s.
            float env = Mathf.Min(1f, t / .006f) * Mathf.Exp(-t * decay);
            float w = 2 * Mathf.PI * freq * t;
            float tone = Mathf.Sin(w) + .22f * Mathf.Sin(3 * w) + .08f * Mathf.Sin(5 * w) + .12f * Mathf.Sin(2 * w);
            buf[i0 + i] += amp * env * tone;
        }
    }

    private static AudioClip Finish(string name, float[] buf)
    {
        float peak = 0; // to about -1 dBFS: louder than the ship's own cues, not deafening
        foreach (var v in buf) peak = Mathf.Max(peak, Mathf.Abs(v));
        // Scales the buffer so the loudest sample is .9, since summed notes can exceed 1 before
        // this step. A silent buffer is left alone rather than divided by zero.
        if (peak > 0) for (int i = 0; i < buf.Length; i++) buf[i] *= .9f / peak;
        // and a 20 ms fade on the end, so it never ends in a click
        int tail = (int)(.020f * Rate);
        // At 44100 Hz the fade is 882 samples long: the last sample is multiplied by 0, and the
        // one 881 samples back by nearly 1.
        for (int i = 0; i < tail && i < buf.Length; i++) buf[buf.Length - 1 - i] *= i / (float)tail;
        var c = AudioClip.Create(name, buf.Length, 1, Rate, false);
        c.SetData(buf, 0);
        return c;
    }

    // G4 C5 E5 G5, and the top held. Ascending because the award comes after the fact, not as a threat.
    private static AudioClip MakeJingle()
    {
        // The held top note starts at .44 s and lasts 1.2 s, so it ends at 1.64 s, inside the
        // buffer.
        float[] b = new float[(int)(1.7f * Rate)];
        Note(b,  0f, 392.00f, .40f, .50f, 7f);
        Note(b,  .14f, 523.25f, .40f, .50f, 7f);
        Note(b,  .28f, 659.25f, .40f, .50f, 7f);
        Note(b,  .44f, 783.99f, 1.2f, .55f, 2.6f);
        Note(b,  .44f, 523.25f, 1.2f, .30f, 2.6f); // and C5 under it, so it is a chord and not a tune
        return Finish("CrewAwards.Jingle", b);
    }

    private static AudioClip MakeDing()
    {
        float[] b = new float[(int)(.70f * Rate)];
        Note(b, 0f, 1318.51f, .70f, .35f, 6f); // E6
        Note(b, 0f, 659.25f, .70f, .20f, 7f); // and E5 under it
        return Finish("CrewAwards.Ding", b);
    }
}
