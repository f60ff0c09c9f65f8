using UnityEngine;
namespace CrewAwards;

// Celebration chimes, made in code (no audio asset to ship). An ascending major-triad arpeggio that rings
// out for over a second, and a single small bell.
internal static class Sound
{
    private const int Rate = 44100;
    private static AudioClip _jingle, _ding;
    private static AudioSource _src;  // lazily made, attached to the map screen

    internal static int JinglesPlayed, DingsPlayed;

    internal static void Jingle(bool fromMonitor)
    {
        if (Play(JingleClip, fromMonitor, 0.8f)) JinglesPlayed++;
    }

    internal static void Ding(bool fromMonitor)
    {
        if (Play(DingClip, fromMonitor, 0.55f)) DingsPlayed++;
    }

    // Returns whether the chime was played.
    //
    // Seen on the map screen, it comes from a 3D source placed on that screen and routed through the ship
    // speaker's mixer group. Otherwise it plays through the HUD's UI audio, if there is one.
    private static bool Play(AudioClip clip, bool fromMonitor, float vol)
    {
        float v = vol * Plugin.SoundVolume.Value;
        if (v <= 0f || clip == null) return false;

        StartOfRound s = StartOfRound.Instance;
        ManualCameraRenderer screen = s != null ? s.mapScreen : null;
        if (fromMonitor && screen != null && screen.mesh != null)
        {
            if (_src == null)
            {
                _src = new GameObject("CrewAwards.Sound").AddComponent<AudioSource>();
                _src.playOnAwake = false;
                _src.spatialBlend = 1f;           // this screen is a world-space quad - 3D it
                _src.rolloffMode = AudioRolloffMode.Linear;
                _src.minDistance = 4f;
                _src.maxDistance = 30f;
                _src.dopplerLevel = 0f;
            }
            if (s.speakerAudioSource != null) _src.outputAudioMixerGroup = s.speakerAudioSource.outputAudioMixerGroup;
            _src.transform.SetParent(screen.mesh.transform, false);
            _src.transform.position = screen.mesh.bounds.center;
            _src.PlayOneShot(clip, v);
            return true;
        }

        HUDManager h = HUDManager.Instance;
        if (h == null || h.UIAudio == null) return false;
        h.UIAudio.PlayOneShot(clip, v);
        return true;
    }

    // additive sine partials (fundamental + 2nd, 3rd and 5th harmonics), each a percussive strike then an exponential ring
    private static void Note(float[] buf, float start, float freq, float len, float amp, float decay)
    {
        int s0 = (int)(start * Rate), n = (int)(len * Rate);
        for (int i = 0; i < n && s0 + i < buf.Length; i++)
        {
            float t = i / (float)Rate;
            float env = Mathf.Min(1f, t / 0.006f) * Mathf.Exp(-t * decay);
            float ph = 2f * Mathf.PI * freq * t;
            float s = Mathf.Sin(ph) + 0.22f * Mathf.Sin(3f * ph) + 0.08f * Mathf.Sin(5f * ph) + 0.12f * Mathf.Sin(2f * ph);
            buf[s0 + i] += amp * env * s;
        }
    }

    private static AudioClip Finish(string name, float[] buf)
    {
        float peak = 0f;
        foreach (float x in buf) peak = Mathf.Max(peak, Mathf.Abs(x));
        if (peak > 0f) for (int i = 0; i < buf.Length; i++) buf[i] *= 0.9f / peak;
        int fade = 882;                                    // 20 ms tail so nothing stops dead
        for (int i = 0; i < fade && i < buf.Length; i++) buf[buf.Length - 1 - i] *= i / (float)fade;
        AudioClip c = AudioClip.Create(name, buf.Length, 1, Rate, false);
        c.SetData(buf, 0);
        return c;
    }

    // three ascending major-triad notes (G, C, E), then G5 over C5 rings for over a second
    private static AudioClip MakeJingle()
    {
        float[] buf = new float[(int)(1.7f * Rate)];
        Note(buf, 0.00f, 392.00f, 0.4f, 0.50f, 7f);   // G4
        Note(buf, 0.14f, 523.25f, 0.4f, 0.50f, 7f);   // C5
        Note(buf, 0.28f, 659.25f, 0.4f, 0.50f, 7f);   // E5
        Note(buf, 0.44f, 783.99f, 1.2f, 0.55f, 2.6f); // G5, long ring
        Note(buf, 0.44f, 523.25f, 1.2f, 0.30f, 2.6f);
        return Finish("CrewAwards.Jingle", buf);
    }

    // a single small high bell - the quieter, more frequent cousin of the jingle
    private static AudioClip MakeDing()
    {
        float[] buf = new float[(int)(0.70f * Rate)];
        Note(buf, 0f, 1318.51f, 0.7f, 0.35f, 6f);  // E6
        Note(buf, 0f, 659.25f, 0.7f, 0.20f, 7f);
        return Finish("CrewAwards.Ding", buf);
    }

    internal static AudioClip JingleClip => _jingle != null ? _jingle : (_jingle = MakeJingle());
    internal static AudioClip DingClip => _ding != null ? _ding : (_ding = MakeDing());
}
