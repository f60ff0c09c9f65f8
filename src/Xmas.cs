/*
 * Drives the Christmas mode from one switch. It renames two award titles, rewrites those titles in
 * the history text, supplies the sleigh-bell clip, and adds snow and a garland around the reel
 * content. The heavy data comes from XmasArt through tasks started in Prepare or Dress. The main
 * thread collects finished results in BellsClip and Tick and only then turns them into Unity
 * objects, as Unity objects are made on the main thread. OnUi must be told of each new canvas
 * before Dress can build the layers, and Tick runs every frame to pick up textures and move the
 * snow.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace CrewAwards;

/// <summary>The Christmas switch. One switch does all of it: two awards' titles ("Nice List" for employee,
/// "Naughty List" for butterfingers), the same titles in the history, sleigh bells between days, and snow and a
/// garland over the reels.
/// The art and the bells are made by XmasArt off the main thread.</summary>
internal static class Xmas
{
    // --- the titles ---
    internal static bool On => Plugin.Christmas != null && Plugin.Christmas.On;

    /// <summary>Upper-cased.</summary>
    internal static string Title(AwardDef d) => Name(d).ToUpperInvariant();

    private static string Name(AwardDef d)
    {
        // With the switch off, every award keeps its usual title; with it on, only the employee
        // and butterfingers ids change.
        if (!On) return d.Title;
        switch (d.Id)
        {
            case "employee": return "Nice List";
            case "butterfingers": return "Naughty List";
            default: return d.Title;
        }
    }

    /// <summary>The history's lines the Christmas way. Only the title right after a line's quota header is renamed,
    /// so the name elsewhere in the text stays.</summary>
    internal static string History(string lines)
    {
        if (!On || string.IsNullOrEmpty(lines)) return lines;
        foreach (var d in Awards.All)
        {
            // Awards whose name the switch leaves unchanged are skipped.
            if (Name(d) == d.Title) continue;
            // In multiline mode the pattern matches, at the start of a line, the QUOTA header up
            // to the crew count and an optional solo marker, then the plain title and a colon.
            // ${1} puts the header back before the new name, so the same title later in the line
            // is untouched.
            lines = Regex.Replace(lines, "(?m)^(QUOTA \\d+ [^,]*, \\d+ days?, \\d+ crew\\. (?:solo, )?)" + Regex.Escape(d.Title) + ":", "${1}" + Name(d) + ":");
        }
        return lines;
    }

    // --- switching it on or off ---

    /// <summary>The toggle's handler. Heavy art is built in Prepare off the main thread: the garland should not cost
    /// the frame the flag flips in.</summary>
    internal static void OnChanged(bool on)
    {
        // The workers start before the layers are shown, so Tick can pick up their results;
        // switching off starts nothing.
        if (on) Prepare();
        Dress();
        Reel.Refresh();
        Plaque.Reface();
    }

    private static void Prepare()
    {
        // A worker starts only when there is neither a result nor a task, so repeated calls never
        // start a second one.
        if (_bells == null && _bellTask == null) _bellTask = Task.Run(XmasArt.Bells);
        if (_flakeTex == null && _flakeTask == null) _flakeTask = Task.Run(XmasArt.FlakeAlpha);
    }

    // --- the cues ---

    // The bells, kept as a clip once they are there. Null until then (the ding serves), which the callers account for.
    private static Task<float[]> _bellTask;
    private static AudioClip _bells;

    internal static AudioClip BellsClip
    {
        get
        {
            if (_bells != null) return _bells;
            Prepare();
            // Not started, still running or failed: the result is null, and callers fall back to
            // the ding.
            if (_bellTask == null || _bellTask.Status != TaskStatus.RanToCompletion) return null;
            // Result returns at once here because the task has run to completion. The clip is made
            // on the main thread, and the task is dropped so this happens only once.
            var s = _bellTask.Result;
            _bells = AudioClip.Create("CrewAwards.SleighBells", s.Length, 1, XmasArt.Rate, false);
            _bells.SetData(s, 0);
            _bellTask = null;
            return _bells;
        }
    }

    // --- the screen ---

    private static Task<byte[]> _tinselTask;
    private static Task<byte[]> _flakeTask;
    private static Texture2D _tinselTex;
    private static Texture2D _flakeTex;
    private static int _w, _h;
    private static RectTransform _content;
    private static GameObject _back, _front, _tinsel;

    /// <summary>A new canvas for the reels. Its objects are made again when Dress needs them; the garland texture only
    /// when the size changed.</summary>
    internal static void OnUi(RectTransform content, int w, int h)
    {
        _content = content;
        // Only the references are cleared; at the same size the garland texture is kept, and Dress
        // reuses it.
        _tinsel = _front = _back = null; // the objects die with the canvas; the textures only with the resolution
        if (w == _w && h == _h) return;
        _w = w; _h = h;
        // A new size drops any pending garland task, so its result, drawn for the old size, is
        // never collected; the old texture is destroyed.
        _tinselTask = null;
        if (_tinselTex != null) { UnityEngine.Object.Destroy(_tinselTex); _tinselTex = null; }
    }

    internal static void Dress()
    {
        if (_content == null) return;
        var on = On;
        _content.localScale = on ? new Vector3(XmasArt.Inset, XmasArt.Inset, 1f) : Vector3.one; // a touch smaller, for the headroom above
        if (on)
        {
            Prepare();
            if (_tinselTex == null && _tinselTask == null)
            {
                // The size is copied into locals so the worker draws at the size it started with,
                // even if OnUi changes the fields in the meantime.
                int w = _w, h = _h;
                _tinselTask = Task.Run(() => XmasArt.Tinsel(w, h));
            }
            if (_back == null) Build();
        }
        // Switching off with nothing built does nothing here; switching off with the layers built
        // hides all three together.
        if (_back != null) { _back.SetActive(on); _front.SetActive(on); _tinsel.SetActive(on); }
    }

    /// <summary>Each frame: pick up what the workers finished, then let the snow move. Cheap when it is off:
    /// a null or inactive check a frame.</summary>
    internal static void Tick()
    {
        // Hidden or not yet built: nothing more happens this frame.
        if (_back == null || !_back.activeSelf) return;
        if (_flakeTex == null && Done(ref _flakeTask, out var f))
        {
            var px = new Color32[f.Length];
            // The worker's bytes are alpha values only, and each becomes a white pixel of that
            // alpha, so the array must hold exactly 256 × 64 values.
            for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 255, 255, f[i]);
            _flakeTex = new Texture2D(XmasArt.FlakeCell * XmasArt.FlakeKinds, XmasArt.FlakeCell, TextureFormat.RGBA32, true) { name = "CrewAwards.Flakes", wrapMode = TextureWrapMode.Clamp };
            _flakeTex.SetPixels32(px);
            _flakeTex.Apply(true, true); // mips on, and unreadable
        }
        if (_tinselTex == null && Done(ref _tinselTask, out var c))
        {
            _tinselTex = new Texture2D(_w, _h, TextureFormat.RGBA32, false) { name = "CrewAwards.Tinsel", wrapMode = TextureWrapMode.Clamp };
            // This is raw RGBA32 data at four bytes a pixel, so the worker's array must be _w × _h
            // × 4 bytes long.
            _tinselTex.LoadRawTextureData(c);
            _tinselTex.Apply(false, true);
        }
        if (_flakeTex != null)
        {
            // Handing over the texture every frame also marks both meshes dirty, which is what
            // makes the flakes move.
            _back.GetComponent<XmasSnow>().Fall(_flakeTex);
            _front.GetComponent<XmasSnow>().Fall(_flakeTex);
        }
        var img = _tinsel.GetComponent<RawImage>();
        // Set once, when the garland arrives; on later frames it is already in place.
        if (_tinselTex != null && img.texture != _tinselTex)
        {
            img.texture = _tinselTex;
            img.enabled = true; // off until the garland is there: without a texture it would draw a white sheet
        }
    }

    private static bool Done(ref Task<byte[]> task, out byte[] r)
    {
        r = null;
        if (task == null || task.Status != TaskStatus.RanToCompletion) return false;
        r = task.Result;
        // The task is cleared once its result is taken, so each result becomes a texture only
        // once.
        task = null;
        return true;
    }

    /// <summary>The two snow layers and the garland, as siblings of the reels' content: one snow layer behind, one in
    /// front, the garland over them. Made hidden; Dress shows them.</summary>
    private static void Build()
    {
        var canvas = _content.parent;
        int i = _content.GetSiblingIndex();
        // Each SetSiblingIndex pushes later siblings down. The back layer at i moves the content
        // to i+1, the front goes to i+2 and the garland to i+3, so they draw as back snow, reels,
        // front snow, garland.
        _back = Snow(canvas, "SnowBack", 0, XmasArt.BackFlakes);
        _back.transform.SetSiblingIndex(i);
        _front = Snow(canvas, "SnowFront", XmasArt.BackFlakes, XmasArt.FrontFlakes);
        _front.transform.SetSiblingIndex(i + 2);
        _tinsel = new GameObject("Tinsel", typeof(RectTransform), typeof(RawImage));
        _tinsel.transform.SetParent(canvas, false);
        Reel.Stretch((RectTransform)_tinsel.transform);
        _tinsel.transform.SetSiblingIndex(i + 3);
        var img = _tinsel.GetComponent<RawImage>();
        img.raycastTarget = false;
        img.enabled = false;
        foreach (var g in new[] { _back, _front, _tinsel }) Reel.SetLayer(g.transform); // the UI layer
    }

    private static GameObject Snow(Transform canvas, string name, int first, int count)
    {
        var o = new GameObject(name, typeof(RectTransform));
        o.transform.SetParent(canvas, false);
        Reel.Stretch((RectTransform)o.transform);
        // Each layer gets a Canvas of its own, so rebuilding its mesh every frame re-batches only
        // that layer.
        o.AddComponent<Canvas>(); o.AddComponent<CanvasRenderer>();
        var s = o.AddComponent<XmasSnow>();
        s.raycastTarget = false;
        // The back layer draws flakes 0 to 89 and the front flakes 90 to 105, so the two layers
        // share no flakes.
        s.First = first; s.Count = count;
        return o;
    }
}

/// <summary>The falling snow, as one mesh on one graphic, a quad per flake, rather than an image per flake. Made again
/// every frame from the clock.</summary>
internal sealed class XmasSnow : MaskableGraphic
{
    internal int First, Count; // the flake indices [First, First+Count) this layer draws
    private Texture2D _tex;

    /// <summary>
    /// With no flake texture the white texture is reported, but OnPopulateMesh draws nothing until
    /// a real one arrives.
    /// </summary>
    public override Texture mainTexture => _tex ? _tex : s_WhiteTexture;

    /// <summary>Handed the flakes' texture, and moved. A changed texture is a material change, or nothing would show.</summary>
    internal void Fall(Texture2D tex)
    {
        if (_tex != tex) { _tex = tex; SetMaterialDirty(); }
        SetVerticesDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        if (_tex == null) return;
        var r = rectTransform.rect;
        if (r.width <= 0) return; // the first frames before the layout settles: there is nothing here to fall on yet
        // For example, a rect 1920 wide gives a scale of 1.5, so a flake 20 units across is drawn
        // 30 pixels wide; the height is passed as r.height / scale, in the same units.
        float scale = r.width / 1280f; // laid out on a 1280-wide field, scaled to this one
        // Real time is used, so the snow keeps falling when the game's time scale is changed.
        float now = Time.realtimeSinceStartup;
        const float sheet = 1f / XmasArt.FlakeKinds; // four frames across the sheet
        for (int k = 0; k < Count; k++)
        {
            XmasArt.Flake(First + k, now, r.height / scale, out float fx, out float fy, out float dia, out float ang, out float puff, out int frame);
            // Flake positions are measured from the top left with y growing downward, hence yMax
            // minus fy.
            var c = new Vector2(r.xMin + fx * scale, r.yMax - fy * scale);
            float hx = dia * .5f * scale;
            float cs = Mathf.Cos(ang) * hx, sn = Mathf.Sin(ang) * hx;
            // The alpha is puff, which multiplies the sheet's own alpha for each flake.
            var col = new Color(.86f, .92f, 1f, puff);
            int i = vh.currentVertCount;
            // The four corners are (±hx, ±hx) rotated by ang about the centre. The u coordinate
            // picks a quarter of the sheet by frame: frame 2 spans .5 to .75.
            vh.AddVert(c + new Vector2(-cs + sn, -sn - cs), col, new Vector2(frame * sheet, 0));
            vh.AddVert(c + new Vector2(-cs - sn, -sn + cs), col, new Vector2(frame * sheet, 1));
            vh.AddVert(c + new Vector2( cs - sn,  sn + cs), col, new Vector2((frame + 1) * sheet, 1));
            vh.AddVert(c + new Vector2( cs + sn,  sn - cs), col, new Vector2((frame + 1) * sheet, 0));
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i, i + 2, i + 3);
        }
    }
}
