/*
 * Plays an awards slideshow from an AwardsResult as a static state machine driven by Tick and
 * LateTick. Queue or PlayNow stores the result and sets the starting state. Tick then waits for
 * the quota animation, the configured delay and a free monitor, or for the game-over screen. After
 * that it shows one card per pick and then a summary. A private orthographic camera renders the UI
 * into Rt, which is either swapped into the ship monitor's material slot or passed to Hud. Stop is
 * the shared exit that undoes whichever placement is active.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

namespace CrewAwards;

internal static class Reel
{
    /// <summary>
    /// Quota path: WaitQuotaAnim, WaitQuotaAnimEnd, Delay, WaitScreen, Playing, then back to Idle.
    /// Final results go WaitFired, Final, then Idle.
    /// </summary>
    private enum St { Idle, WaitQuotaAnim, WaitQuotaAnimEnd, Delay, WaitScreen, Playing, WaitFired, Final }
    internal enum Where { None, Monitor, Hud }

    /// <summary>
    /// The UI root sits high above the origin, and the camera culls to Layer only, so it renders
    /// nothing but the objects built here. Layer 5 is Unity's built-in UI layer.
    /// </summary>
    private static readonly Vector3 Spot = new(0, 3000f, 0);
    private const int Layer = 5;
    /// <summary>
    /// Footer width on the summary. Cards narrow it to 880 so it ends before the pager dots at the
    /// bottom right.
    /// </summary>
    private const float FootCard = 1180;

    // The palette of the terminal's own screen.
    internal static readonly Color Amber = new(1f, 0.59f, 0.16f);
    internal static readonly Color Dim = new(0.62f, 0.34f, 0.10f);
    internal static readonly Color Bg = new(0.047f, 0.035f, 0.024f);

    /// <summary>
    /// A quota reel lasts Picks.Count * CardSeconds + SummarySeconds. With 3 picks, the cards fill
    /// 0 to 15 s, the summary shows until 25 s, and then the reel ends.
    /// </summary>
    internal const float CardSeconds = 5f;
    internal const float SummarySeconds = 10f;
    /// <summary>
    /// Seconds spent in WaitScreen hoping for a free monitor before the reel falls back to the HUD.
    /// </summary>
    internal const float ScreenWait = 10f;
    internal const float FinalMax = 45f;
    /// <summary>
    /// WaitFired gives up this many seconds after queuing if the game-over screen never appears
    /// long enough.
    /// </summary>
    internal const float FiredWait = 90f;
    /// <summary>
    /// The game-over screen must stay up this long, without interruption, before the final awards
    /// appear.
    /// </summary>
    internal const float FinalLead = 3.5f;

    private static St _st = St.Idle;
    /// <summary>
    /// Real-time stamp of when the current state began. Every timeout in Tick measures against it,
    /// and it ignores time scale.
    /// </summary>
    private static float _t0;
    /// <summary>
    /// Time the game-over screen was first seen up, or -1 while it is not up or not yet seen.
    /// </summary>
    private static float _firedUpAt = -1f;
    internal static Where Place = Where.None;
    /// <summary>
    /// Index 0..n-1 is a card, n is the summary, and -1 means nothing is shown yet.
    /// </summary>
    internal static int Slide = -1;
    private static AwardsResult _r;
    internal static int TimesPlayed, TimesOnHud, FinalsShown;
    /// <summary>
    /// Read by the WaitFired and Final states. This class only clears it, at session start.
    /// </summary>
    internal static bool FiredScreenUp;

    private static GameObject _root;
    private static Camera _cam;
    internal static RenderTexture Rt;
    /// <summary>
    /// _mat is our copy of the screen material carrying Rt. _under is whatever material occupied
    /// the slot before ours, and Restore puts it back.
    /// </summary>
    private static Material _mat, _under;
    /// <summary>
    /// The renderer _mat was built from. BuildMat rebuilds the material when the screen renderer
    /// changes.
    /// </summary>
    private static ManualCameraRenderer _matFor;
    private static TextMeshProUGUI _hdrL, _hdrR, _title, _name, _stat, _foot;
    private static RawImage _icon;
    private static GameObject _card, _summary;
    /// <summary>
    /// Dots and Cells are built once with Awards.MaxCards entries each. Show hides the ones beyond
    /// the current pick count.
    /// </summary>
    private static readonly List<Image> Dots = new();
    private static readonly List<(RawImage icon, TextMeshProUGUI title, TextMeshProUGUI name, TextMeshProUGUI stat, GameObject go)> Cells = new();
    private static Sprite _disc, _ring;

    internal static bool Playing => _st == St.Playing;
    internal static bool ShowingFinal => _st == St.Final;
    internal static bool WaitingForScreen => _st == St.WaitScreen;
    /// <summary>
    /// One slide per pick plus the summary slide.
    /// </summary>
    internal static int SlideCount => _r == null ? 0 : _r.Picks.Count + 1;
    /// <summary>
    /// Null while waiting or idle, so Refresh redraws only when a slide is actually on screen.
    /// </summary>
    internal static AwardsResult Showing => _st is St.Playing or St.Final ? _r : null;

    internal static void OnSessionStart()
    {
        // Clears any reel or final left over from an earlier session, including a monitor material
        // swap.
        Stop();
        FiredScreenUp = false;
    }

    internal static void Queue(AwardsResult r)
    {
        if (r == null) return;
        // Final results always reach Plaque first. The game-over slideshow is optional and plays
        // even with zero picks, in which case its summary says nobody stood out.
        if (r.Final)
        {
            Plaque.Show(r);
            if (!Plugin.ShowFinal.Value) return;
            Stop();
            _r = r;
            // Resetting _firedUpAt makes a game-over screen seen before queuing start its
            // FinalLead count afresh.
            _st = St.WaitFired; _t0 = Time.realtimeSinceStartup; _firedUpAt = -1;
            Host.Log($"final awards queued: {r.Picks.Count} award(s) for {r.QuotasMet} quota(s) met");
            return;
        }
        // When the reel is off or there are no picks, Plaque gets the result immediately.
        // Otherwise it waits until the reel finishes in Tick.
        if (!Plugin.ShowReel.Value) { Plaque.Show(r); return; }
        if (r.Picks.Count == 0) { Host.Log("no awards this quota; no reel"); Plaque.Show(r); return; }
        Stop();
        _r = r;
        _st = St.WaitQuotaAnim; _t0 = Time.realtimeSinceStartup;
        Host.Log($"reel queued: {r.Picks.Count} card(s)");
    }

    internal static void PlayNow(AwardsResult r)
    {
        // Unlike Queue, this refuses a result with no picks, even a final one. It also skips the
        // quota animation and the delay.
        if (r == null || r.Picks.Count == 0) return;
        Stop();
        _r = r;
        _st = r.Final ? St.WaitFired : St.WaitScreen; _t0 = Time.realtimeSinceStartup;
    }

    // The slide on screen, shown again: a switch of the Christmas mode shows at once.
    internal static void Refresh()
    {
        if (Showing != null) Show(Slide);
    }

    internal static void Stop()
    {
        // Undoing the placement depends on Place, so it must run before Place is reset.
        if (Place == Where.Monitor) Restore();
        if (Place == Where.Hud) Hud.Hide();
        Place = Where.None;
        _st = St.Idle;
        Slide = -1;
        // Only the camera is switched off. The UI objects and Rt are kept for the next reel.
        if (_cam != null) _cam.enabled = false;
    }

    // ---- waiting -------------------------------------------------------

    private static bool QuotaAnim => HUDManager.Instance != null && HUDManager.Instance.displayingNewQuota;

    private static ManualCameraRenderer Screen => StartOfRound.Instance != null ? StartOfRound.Instance.mapScreen : null;

    // The screen is free when its mesh is showing and the material in its slot is the ship's own (on, off, or one of the
    // camera views) or ours.
    internal static bool MonitorFree
    {
        get
        {
            var ms = Screen;
            // An inactive mesh or an out-of-range material slot counts as busy.
            if (ms == null || ms.mesh == null || !ms.mesh.gameObject.activeInHierarchy) return false;
            var mats = ms.mesh.sharedMaterials;
            if (ms.materialIndex < 0 || ms.materialIndex >= mats.Length) return false;
            return IsVanillaOrOurs(ms, mats[ms.materialIndex]);
        }
    }

    private static bool IsVanillaOrOurs(ManualCameraRenderer ms, Material m)
    {
        if (m == null) return false;
        if (m == _mat || m == ms.onScreenMat || m == ms.offScreenMat) return true;
        // Any material the ship uses for one of its camera feeds also counts as free.
        if (ms.cameraViews != null) foreach (var v in ms.cameraViews) if (v != null && v.cameraMaterial == m) return true;
        return false;
    }

    internal static void Tick()
    {
        float now = Time.realtimeSinceStartup;
        switch (_st)
        {
            case St.WaitQuotaAnim:
                // If the quota animation has not started within 6 s, the reel stops waiting for
                // it.
                if (QuotaAnim) _st = St.WaitQuotaAnimEnd;
                else if (now - _t0 > 6f) { _st = St.Delay; _t0 = now; }
                break;
            case St.WaitQuotaAnimEnd:
                if (!QuotaAnim || now - _t0 > 40f) { _st = St.Delay; _t0 = now; }  // the flag can stick; the reel must not
                break;
            case St.Delay:
                if (now - _t0 >= Plugin.ReelDelay.Value) { _st = St.WaitScreen; _t0 = now; }
                break;
            case St.WaitScreen:
                // The HUD setting skips the monitor check entirely.
                if (Plugin.ReelOnHud.Value) Begin(Where.Hud);
                else if (MonitorFree) Begin(Where.Monitor);
                else if (now - _t0 >= ScreenWait) { Host.Log($"the monitor is busy after {ScreenWait:F0} s; the reel plays on the HUD"); Begin(Where.Hud); }
                break;
            case St.Playing:
                // When something else claims the monitor, our material is pulled out and the same
                // Rt is handed to the HUD. The slide timing continues uninterrupted.
                if (Place == Where.Monitor && !MonitorFree)
                {
                    Host.Log("the monitor was taken over mid-reel; moving to the HUD");
                    Restore();
                    Place = Where.Hud;
                    Hud.Show(Rt);
                    TimesOnHud++;
                }
                float el = now - _t0;
                int n = _r.Picks.Count;
                // With 3 picks, el = 7.2 s gives card 1, and el = 16 s gives slide 3, the summary.
                // The reel ends at 25 s.
                int slide = el < n * CardSeconds ? (int)(el / CardSeconds) : n;
                // The result is copied before Stop so Plaque receives it once the screen is
                // released.
                if (el >= n * CardSeconds + SummarySeconds) { Host.Log("reel done"); var done = _r; Stop(); Plaque.Show(done); break; }
                if (slide != Slide)
                {
                    Show(slide);
                    // Slide 0 is drawn by Begin, which plays the jingle, so Tick only plays the
                    // between-slide sound from the second slide on.
                    if (slide > 0) Sound.Between(Place == Where.Monitor);
                }
                break;
            case St.WaitFired:
                // Wait until the game-over screen has been up for a moment before announcing anything.
                if (!FiredScreenUp) _firedUpAt = -1;
                else if (_firedUpAt < 0) _firedUpAt = now;
                // If the screen comes up at time t, the final shows at t + 3.5 s. A drop of
                // FiredScreenUp resets the count, but FiredWait still runs from the queue time.
                if (_firedUpAt >= 0 && now - _firedUpAt >= FinalLead) BeginFinal();
                else if (now - _t0 > FiredWait) { Host.Log("final awards: the game-over screen never came; dropped"); Stop(); }
                break;
            case St.Final:
                // The final is taken down when the game-over screen goes away, or after FinalMax
                // seconds at most.
                if (!FiredScreenUp || now - _t0 > FinalMax) { Host.Log("final awards done"); Stop(); }
                break;
        }
    }

    // A reel on the monitor must survive whatever the ship does to the monitor material afterwards: whatever got put in
    // our slot is remembered and replaced by our material again.
    internal static void LateTick()
    {
        if (_st != St.Playing || Place != Where.Monitor) return;
        var ms = Screen;
        // A missing screen ends the reel, because nothing can be restored.
        if (ms == null || ms.mesh == null) { Stop(); return; }
        var mats = ms.mesh.sharedMaterials;
        int slot = ms.materialIndex;
        if (slot < 0 || slot >= mats.Length) return;
        // sharedMaterials returns a copy of the array, so the edited array must be assigned back.
        // _under always holds the most recent foreign material, which Restore will put back.
        if (mats[slot] != _mat) { _under = mats[slot]; mats[slot] = _mat; ms.mesh.sharedMaterials = mats; }
    }

    // ---- showing -------------------------------------------------------

    private static void Begin(Where where)
    {
        var ms = Screen;
        // When BuildMat fails, the monitor request falls back to the HUD rather than aborting the
        // reel.
        if (!BuildUi(ms)) { Stop(); return; }
        if (where == Where.Monitor && !BuildMat(ms)) where = Where.Hud;
        _st = St.Playing;
        _t0 = Time.realtimeSinceStartup;
        // Slide is -1 so that Show(0) below and later Tick comparisons see a change.
        Slide = -1;
        _cam.enabled = true;
        Place = where;
        TimesPlayed++;
        // _st and Place are set first because LateTick returns early unless the reel is Playing on
        // the monitor. This call performs the first material swap at once.
        if (where == Where.Monitor) LateTick(); else { Hud.Show(Rt); TimesOnHud++; }
        Show(0);
        Sound.Jingle(where == Where.Monitor);
        // Any exception from the tip display is swallowed so the reel still plays.
        if (where == Where.Monitor) { try { HUDManager.Instance?.DisplayTip("Crew awards", "On the ship monitor now.", false, false, "LC_Tip1"); } catch { } }
        Host.Log($"reel playing on the {(where == Where.Monitor ? "monitor" : "HUD")}: {_r.Picks.Count} card(s) + summary");
    }

    private static void BeginFinal()
    {
        if (!BuildUi(Screen)) { Stop(); return; }
        _st = St.Final;
        _t0 = Time.realtimeSinceStartup;
        _cam.enabled = true;
        Place = Where.Hud;
        // The final skips the cards and goes straight to the summary slide, on the HUD only.
        Show(_r.Picks.Count);
        Hud.Show(Rt, true);
        FinalsShown++;
        Sound.Jingle(false);
        Host.Log($"final awards showing on the game-over screen: {_r.Picks.Count} award(s)");
    }

    private static void Restore()
    {
        var ms = Screen;
        if (ms == null || ms.mesh == null) return;
        var mats = ms.mesh.sharedMaterials;
        int slot = ms.materialIndex;
        // The slot is only restored if it still holds our material. With no remembered material,
        // the screen gets onScreenMat.
        if (slot >= 0 && slot < mats.Length && mats[slot] == _mat)
        {
            mats[slot] = _under != null ? _under : ms.onScreenMat;
            ms.mesh.sharedMaterials = mats;
        }
        _under = null;
    }

    private static void Show(int slide)
    {
        Slide = slide;
        var r = _r;
        int n = r.Picks.Count;
        if (r.Final)
        {
            _hdrL.text = "FINAL AWARDS";
            // For example, QuotasMet 1 and Days 4 give "1 QUOTA MET  -  4 DAYS".
            _hdrR.text = $"{(r.QuotasMet == 1 ? "1 QUOTA" : r.QuotasMet + " QUOTAS")} MET  -  {r.Days} {(r.Days == 1 ? "DAY" : "DAYS")}";
        }
        else
        {
            _hdrL.text = r.Solo ? "QUOTA REPORT" : "CREW AWARDS";
            // QuotaIndex is zero-based, so 0 shows as QUOTA 1. Closed "met" shows as MET, and any
            // other value is upper-cased as given.
            _hdrR.text = $"QUOTA {r.QuotaIndex + 1}  -  {Awards.Money(r.Collected)} / {Awards.Money(r.Quota)}  {(r.Closed == "met" ? "MET" : r.Closed.ToUpperInvariant())}";
        }
        // Any slide index at or past the pick count shows the summary, which is how BeginFinal's
        // Show(n) selects it.
        bool summary = slide >= n;
        _card.SetActive(!summary);
        _summary.SetActive(summary);
        var fr = (RectTransform)_foot.transform;
        if (!summary)
        {
            var p = r.Picks[slide];
            _icon.texture = Icons.Get(p.Def.Icon);
            _title.text = r.Solo ? "YOUR BEST: " + Xmas.Title(p.Def) : Xmas.Title(p.Def);
            _name.text = p.NameText;
            _stat.text = p.Def.Line(p.Value);
            _foot.text = $"{(r.Days == 1 ? "1 day" : $"Days 1-{r.Days}")}  -  {r.Crew} crew";
            fr.sizeDelta = new(880, fr.sizeDelta.y);
            for (int i = 0; i < Dots.Count; i++)
            {
                Dots[i].gameObject.SetActive(i < n);
                // The current card's dot is a filled disc and the rest are rings. Dots beyond the
                // pick count are hidden.
                Dots[i].sprite = i == slide ? DiscSprite : RingSprite;
            }
        }
        else
        {
            for (int i = 0; i < Cells.Count; i++)
            {
                var c = Cells[i];
                c.go.SetActive(i < n);
                if (i >= n) continue;
                var p = r.Picks[i];
                c.icon.texture = Icons.Get(p.Def.Icon);
                c.title.text = Xmas.Title(p.Def);
                c.name.text = p.NameText;
                c.stat.text = p.Def.Line(p.Value);
            }
            fr.sizeDelta = new(FootCard, fr.sizeDelta.y);
            if (r.Final)
            {
                _foot.text = n == 0 ? "Nobody stood out. The Company thanks you for your service." : "The Company thanks you for your service.";
            }
            else
            {
                var term = TimeOfDay.Instance;
                // A negative days-until-deadline shows as 0. Without a TimeOfDay, the next-quota
                // sentence is left out.
                string next = term != null ? $"  Next: {Awards.Money(term.profitQuota)} in {Mathf.Max(0, term.daysUntilDeadline)} days." : "";
                _foot.text = "Type AWARDS at the terminal." + next;
            }
        }
        // Logs the slide change. On cards it names the pick's Id and name.
        Host.Log(summary ? (r.Final ? "final awards: summary" : "reel: summary") : $"reel: card {slide + 1}/{n} {r.Picks[slide].Id} {r.Picks[slide].NameText}");
    }

    // ---- the UI --------------------------------------------------------

    // The pager dots are two states of one shape: an empty ring and a disc.
    private static Sprite DiscSprite => _disc != null ? _disc : _disc = Sprite.Create(Circle(true), new(0, 0, 32, 32), new(0.5f, 0.5f));
    /// <summary>
    /// Both sprites are created on first use and cached. Their rect spans the whole 32x32 texture
    /// with a centred pivot.
    /// </summary>
    private static Sprite RingSprite => _ring != null ? _ring : _ring = Sprite.Create(Circle(false), new(0, 0, 32, 32), new(0.5f, 0.5f));

    /// <summary>
    /// White pixels whose alpha depends on the distance d from the texture centre, measured at
    /// pixel centres (+0.5).
    /// </summary>
    private static Texture2D Circle(bool fill)
    {
        var t = new Texture2D(32, 32, TextureFormat.RGBA32, false);
        for (int y = 0; y < 32; y++)
            for (int x = 0; x < 32; x++)
            {
                float d = new Vector2(x + 0.5f - 16, y + 0.5f - 16).magnitude;
                // Disc: opaque up to d = 14, fading to 0 at 15. Ring: opaque for d between 12.9
                // and 14.1, fading to 0 at 11.9 and 15.1. The centre pixel, d ≈ 0.71, gets 1 for
                // the disc and 0 for the ring.
                float a = fill ? Mathf.Clamp01(15 - d) : Mathf.Clamp01(1.6f - Mathf.Abs(d - 13.5f));
                t.SetPixel(x, y, new(1, 1, 1, a));
            }
        t.Apply();
        return t;
    }

    // The monitor's own font, then the terminal's, then the TextMeshPro default.
    internal static TMP_FontAsset Font()
    {
        // Each fallback step checks every link for null, so a missing scene object just moves on
        // to the next source.
        var sr = StartOfRound.Instance;
        if (sr != null && sr.screenLevelDescription != null && sr.screenLevelDescription.font != null) return sr.screenLevelDescription.font;
        var term = Object.FindObjectOfType<Terminal>();
        if (term != null && term.screenText != null && term.screenText.textComponent != null) return term.screenText.textComponent.font;
        return TMP_Settings.defaultFontAsset;
    }

    private static bool BuildUi(ManualCameraRenderer ms)
    {
        // The UI is built once and reused. If Rt was lost but the root survives, the root is
        // destroyed and everything is rebuilt, including Dots and Cells.
        if (_root != null && Rt != null) return true;
        if (_root != null) Object.Destroy(_root);
        Dots.Clear();
        Cells.Clear();
        var map = ms != null && ms.cam != null ? ms.cam.targetTexture : null;
        // The texture matches the map camera's aspect, or 13:9 without one.
        float aspect = map != null && map.height > 0 ? (float)map.width / map.height : 13f / 9f;
        // Height is at least 720. For example, a 640x480 map texture gives aspect 1.333, h = 720
        // and w = 960.
        int h = Mathf.Max(720, map != null ? map.height : 720), w = Mathf.RoundToInt(h * aspect);
        Rt = new(w, h, 24, RenderTextureFormat.ARGB32) { name = "CrewAwards.Reel", filterMode = FilterMode.Bilinear };
        Rt.Create();
        Host.Log($"reel texture: map texture {(map != null ? map.width + "x" + map.height : "none")}, ours {w}x{h}");

        _root = new("CrewAwards.Reel");
        // Survives scene loads, which is why BuildUi reuses it instead of rebuilding every reel.
        Object.DontDestroyOnLoad(_root);
        _root.transform.position = Spot;
        _root.layer = Layer;
        _cam = _root.AddComponent<Camera>();
        _cam.enabled = false;
        _cam.clearFlags = CameraClearFlags.SolidColor;
        _cam.backgroundColor = Bg;
        _cam.cullingMask = 1 << Layer;
        _cam.orthographic = true;
        // Orthographic size 1 with the canvas plane at distance 1 keeps the canvas between the
        // 0.01 and 10 clip planes.
        _cam.orthographicSize = 1f;
        _cam.nearClipPlane = 0.01f;
        _cam.farClipPlane = 10f;
        _cam.targetTexture = Rt;
        // HDRP camera settings, copied from the map camera when there is one.
        var rp = _root.AddComponent<HDAdditionalCameraData>();
        var srp = ms != null && ms.cam != null ? ms.cam.GetComponent<HDAdditionalCameraData>() : null;
        // The copied HDRP settings would carry the map camera's clear mode, so the background
        // colour is forced back to Bg afterwards.
        if (srp != null) srp.CopyTo(rp);
        rp.clearColorMode = HDAdditionalCameraData.ClearColorMode.BackgroundColor;
        rp.backgroundColorHDR = Bg;
        var go = new GameObject("Canvas") { layer = Layer };
        go.transform.SetParent(_root.transform, false);
        var c = go.AddComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceCamera;
        c.worldCamera = _cam;
        c.planeDistance = 1f;
        var scaler = go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new(1280, 720);
        // Scaling from width alone against 1280x720 makes every position and size below 1280x720
        // reference units.
        scaler.matchWidthOrHeight = 0f;
        // The page sits under one stretched content object, which the Christmas layers go around.
        var content = new GameObject("Content", typeof(RectTransform)) { layer = Layer };
        content.transform.SetParent(go.transform, false);
        Stretch((RectTransform)content.transform);
        var t = content.transform;
        var font = Font();

        // Header: the page on the left, the quota on the right.
        _hdrL = Text(t, "HeaderL", font, 44, Amber, TextAlignmentOptions.TopLeft, new(0, 1), new(40, -28), new(560, 60), autoSize: true, minSize: 30);
        // The TopRight alignment puts the pivot at (1,1), so -40 is an inset from the right edge.
        _hdrR = Text(t, "HeaderR", font, 36, Amber, TextAlignmentOptions.TopRight, new(1, 1), new(-40, -32), new(640, 48), autoSize: true, minSize: 24);
        Img(t, "Rule", Dim, new(0, 1), new(1, 1), new(0.5f, 1), new(0, -92), new(-80, 3)).raycastTarget = false;
        _foot = Text(t, "Footer", font, 34, Amber, TextAlignmentOptions.BottomLeft, new(0, 0), new(40, 26), new(FootCard, 46), autoSize: true, minSize: 24);

        // One award, large.
        _card = new("Card", typeof(RectTransform)) { layer = Layer };
        _card.transform.SetParent(t, false);
        Stretch((RectTransform)_card.transform);
        var ct = _card.transform;
        _icon = Raw(ct, "Icon", new(0, 0.5f), new(250, -20), new(260, 260));
        _title = Text(ct, "Title", font, 54, Amber, TextAlignmentOptions.TopLeft, new(0, 0.5f), new(450, 150), new(790, 70), autoSize: true, minSize: 30);
        _name = Text(ct, "Name", font, 150, Amber, TextAlignmentOptions.TopLeft, new(0, 0.5f), new(450, 70), new(790, 180), autoSize: true, minSize: 50);
        _stat = Text(ct, "Stat", font, 42, Amber, TextAlignmentOptions.TopLeft, new(0, 0.5f), new(452, -120), new(790, 58), autoSize: true, minSize: 26);
        for (int i = 0; i < Awards.MaxCards; i++)
        {
            // x = -28 - (MaxCards - i) * 40. The last dot sits 68 units left of the right edge,
            // and each earlier dot sits 40 further left.
            var d = Img(ct, "Dot" + i, Amber, new(1, 0), new(1, 0), new(0.5f, 0.5f), new(-40 - (Awards.MaxCards - i) * 40 + 12, 48), new(26, 26));
            d.sprite = RingSprite;
            Dots.Add(d);
        }

        // The summary: two columns of three.
        _summary = new("Summary", typeof(RectTransform)) { layer = Layer };
        _summary.transform.SetParent(t, false);
        Stretch((RectTransform)_summary.transform);
        for (int i = 0; i < Awards.MaxCards; i++)
        {
            // For example, i = 3 gives column 1, row 1: 10 units right of the centre line and 300
            // units down.
            int col = i % 2, row = i / 2;
            var g = new GameObject("Cell" + i, typeof(RectTransform)) { layer = Layer };
            g.transform.SetParent(_summary.transform, false);
            var rt = (RectTransform)g.transform;
            rt.anchorMin = rt.anchorMax = new(col * 0.5f, 1);
            rt.pivot = new(0, 1);
            rt.anchoredPosition = new(col == 0 ? 50 : 10, -120 - row * 180);
            rt.sizeDelta = new(600, 175);
            var icon = Raw(g.transform, "Icon", new(0, 1), new(50, -70), new(96, 96));
            var title = Text(g.transform, "Title", font, 38, Amber, TextAlignmentOptions.TopLeft, new(0, 1), new(115, -6), new(485, 46), autoSize: true, minSize: 24);
            var name = Text(g.transform, "Name", font, 56, Amber, TextAlignmentOptions.TopLeft, new(0, 1), new(115, -50), new(485, 66), autoSize: true, minSize: 28);
            var stat = Text(g.transform, "Stat", font, 34, Amber, TextAlignmentOptions.TopLeft, new(0, 1), new(117, -118), new(485, 44), autoSize: true, minSize: 22);
            Cells.Add((icon, title, name, stat, g));
        }

        // Scanlines: one dark row in every three, drawn last so they sit over everything.
        var sl = new GameObject("Scanlines", typeof(RectTransform), typeof(RawImage)) { layer = Layer };
        sl.transform.SetParent(t, false);
        Stretch((RectTransform)sl.transform);
        var lines = new Texture2D(1, 3, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Repeat, filterMode = FilterMode.Point };
        lines.SetPixel(0, 0, new(0, 0, 0, 0.3f));
        lines.SetPixel(0, 1, Color.clear);
        lines.SetPixel(0, 2, Color.clear);
        lines.Apply();
        var raw = sl.GetComponent<RawImage>();
        raw.texture = lines;
        // A uv height of 240 repeats the 3-pixel texture 240 times, giving 720 rows. Point
        // filtering keeps the dark rows sharp.
        raw.uvRect = new(0, 0, 1, 240f);
        raw.raycastTarget = false;

        // Every object under the root is forced onto Layer so the camera's culling mask includes
        // it.
        SetLayer(_root.transform);
        Xmas.OnUi((RectTransform)t, w, h);
        Xmas.Dress();
        return true;
    }

    private static bool BuildMat(ManualCameraRenderer ms)
    {
        // Requires Rt, so BuildUi must run first, as it does in Begin.
        if (ms == null || ms.mesh == null || ms.onScreenMat == null || Rt == null) return false;
        if (_mat != null && _matFor == ms) return true;
        if (_mat != null) Object.Destroy(_mat);
        // A copy of the screen's on-material keeps its shader and settings, so the reel looks lit
        // like the monitor.
        _mat = new(ms.onScreenMat) { name = "CrewAwards.ReelScreen" };
        _matFor = ms;
        // Every texture property of the screen material that holds a render texture gets ours; if none does, the main texture.
        var set = new List<string>();
        foreach (string p in _mat.GetTexturePropertyNames())
            if (_mat.GetTexture(p) is RenderTexture) { _mat.SetTexture(p, Rt); set.Add(p); }
        if (set.Count == 0) { _mat.mainTexture = Rt; set.Add("mainTexture"); }
        Host.Log($"reel screen: {ms.mesh.name} slot {ms.materialIndex}, shader {_mat.shader?.name}, set {string.Join(",", set)}");
        return true;
    }

    internal static void SetLayer(Transform t, int layer = Layer)
    {
        t.gameObject.layer = layer;
        // Recursive, so it covers the whole subtree below t.
        foreach (Transform c in t) SetLayer(c, layer);
    }

    internal static void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        // Fills the parent exactly: anchors at the corners and zero offsets.
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }

    internal static TextMeshProUGUI Text(Transform parent, string name, TMP_FontAsset font, float size, Color col, TextAlignmentOptions align,
        Vector2 anchor, Vector2 pos, Vector2 box, bool autoSize = false, float minSize = 10)
    {
        var go = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
        go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        rt.anchorMin = rt.anchorMax = anchor;
        // The pivot's x follows the anchor and its y follows the vertical alignment. Bottom aligns
        // give 0, Center gives 0.5, and everything else gives 1. The footer, anchored at (0,0) and
        // aligned BottomLeft, therefore pivots at its bottom-left corner.
        rt.pivot = new(anchor.x, (align == TextAlignmentOptions.Bottom || align == TextAlignmentOptions.BottomLeft) ? 0 : (align == TextAlignmentOptions.Center ? 0.5f : 1));
        rt.anchoredPosition = pos;
        rt.sizeDelta = box;
        var tmp = go.AddComponent<TextMeshProUGUI>();
        if (font != null) tmp.font = font;
        tmp.fontSize = size;
        tmp.color = col;
        tmp.alignment = align;
        tmp.enableWordWrapping = false;
        tmp.overflowMode = TextOverflowModes.Ellipsis;
        tmp.raycastTarget = false;
        // Auto-size shrinks the text from size down to minSize to fit the box. Anything still too
        // long is cut with an ellipsis, since wrapping is off.
        if (autoSize) { tmp.enableAutoSizing = true; tmp.fontSizeMax = size; tmp.fontSizeMin = minSize; }
        return tmp;
    }

    internal static Image Img(Transform parent, string name, Color col, Vector2 aMin, Vector2 aMax, Vector2 pivot, Vector2 pos, Vector2 size)
    {
        var go = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
        go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        rt.anchorMin = aMin;
        rt.anchorMax = aMax;
        rt.pivot = pivot;
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        var i = go.AddComponent<Image>();
        i.color = col;
        i.raycastTarget = false;
        return i;
    }

    /// <summary>
    /// The pivot is centred, so centre places the middle of the image. The tint defaults to Amber
    /// and colours the icon texture.
    /// </summary>
    internal static RawImage Raw(Transform parent, string name, Vector2 anchor, Vector2 centre, Vector2 size, Color? col = null)
    {
        var go = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
        go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        rt.anchorMin = rt.anchorMax = anchor;
        rt.pivot = new(0.5f, 0.5f);
        rt.anchoredPosition = centre;
        rt.sizeDelta = size;
        var i = go.AddComponent<RawImage>();
        i.color = col ?? Amber;
        i.raycastTarget = false;
        return i;
    }
}
