using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

namespace CrewAwards;

// The winner's name, framed on a ship wall. Show queues a result; Tick builds the
// plaque once the ship is ready, and leaves an identical plaque up rather than
// remaking it.
//
// Placement: a wall beside the monitor is tried first, then one beside the terminal,
// then any wall hit near the monitor. The wall must be flat over the plaque's area
// and nothing may overlap the plaque's box.
internal static class Plaque
{
    private static readonly Vector3 Spot = new Vector3(0, 3100, 0);  // clear of the ship, render-only
    internal const float W = 0.56f, H = 0.42f, Border = 0.035f;
    internal const float Depth = 0.03f;                              // frame depth
    private const int Layer = 5;                                     // the UI layer
    internal static GameObject Current;
    internal static string Name = "";
    internal static string Where = "";
    private static AwardsResult _pending;
    private static bool _hasPending;
    private static string _shownKey;
    private static Texture2D _faceTex;

    // Rejection counts from the last search: no wall, off-plane, not flat, blocked.
    internal static readonly int[] Why = new int[4];
    internal static readonly Dictionary<string, int> InWay = new Dictionary<string, int>();
    internal static int TimesPlaced;

    internal static string WhyText
    {
        get
        {
            return $"no wall {Why[0]}, off-plane {Why[1]}, not flat {Why[2]}, blocked {Why[3]}"
                   + (InWay.Count > 0
                       ? " (" + string.Join(", ", InWay.Select(kv => $"{kv.Key} x{kv.Value}")) + ")"
                       : "");
        }
    }

    internal static void OnSessionStart()
    {
        Remove();
        _pending = null;
        _hasPending = false;
    }

    internal static void Show(AwardsResult r)
    {
        _pending = r;
        _hasPending = true;
    }

    internal static void Tick()
    {
        if (!_hasPending) return;
        var sor = StartOfRound.Instance;
        if (sor == null || sor.elevatorTransform == null || sor.mapScreen == null) return;
        _hasPending = false;
        var r = _pending;
        _pending = null;
        var name = Winner(r);
        if (name == null || !Plugin.ShowPlaque.Value)
        {
            if (null != Current) Host.Log("plaque taken down");
            Remove();
            return;
        }
        var key = $"{r.QuotaIndex}|{name}";
        if (null != Current && _shownKey == key) return;
        Remove();
        Build(r, name);
        _shownKey = key;
    }

    // An ordinary quota met names one employee; a final result, or one closed another
    // way, has none.
    internal static string Winner(AwardsResult r)
    {
        if (r == null || r.Final || r.Closed != "met") return null;
        var emp = r.Picks.FirstOrDefault(p => p.Id == "employee");
        if (emp != null) return emp.NameText;
        if (r.Solo && r.Picks.Count > 0) return r.Picks[0].NameText;
        return null;
    }

    internal static void Remove()
    {
        if (null != Current) Object.Destroy(Current);
        Current = null;
        Name = "";
        Where = "";
        _shownKey = null;
    }

    private static void Build(AwardsResult r, string name)
    {
        var sor = StartOfRound.Instance;
        var ms = sor.mapScreen;  // non-null; Tick checks before calling
        Vector3 pos, normal;
        string where;
        if (!FindSpot(sor, ms, out pos, out normal, out where))
        {
            Host.Log("plaque: no spot found; none this quota");
            return;
        }
        if (_faceTex != null) Object.Destroy(_faceTex);
        _faceTex = RenderFace(r, name);

        var root = new GameObject("CrewAwards.Plaque");
        root.transform.SetPositionAndRotation(pos + normal * 0.019f, Quaternion.LookRotation(-normal, Vector3.up));
        root.transform.SetParent(sor.elevatorTransform, true);

        // A thin box behind the face, wider than it by the border on every side.
        var frame = GameObject.CreatePrimitive(PrimitiveType.Cube);
        frame.name = "Frame";
        Object.Destroy(frame.GetComponent<Collider>());
        frame.transform.SetParent(root.transform, false);
        frame.transform.localScale = new Vector3(W + 2 * Border, H + 2 * Border, Depth);
        frame.GetComponent<MeshRenderer>().sharedMaterial = FrameMat(ms);

        var face = GameObject.CreatePrimitive(PrimitiveType.Quad);
        face.name = "Face";
        Object.Destroy(face.GetComponent<Collider>());
        face.transform.SetParent(root.transform, false);
        face.transform.localPosition = new Vector3(0, 0, -0.017f);
        face.transform.localScale = new Vector3(W, H, 1f);
        face.GetComponent<MeshRenderer>().sharedMaterial = FaceMat(ms, _faceTex);
        Current = root;
        Name = name;
        Where = where;
        TimesPlaced++;
        Host.Log($"plaque up: {name}, quota {r.QuotaIndex + 1}, {where} at {root.transform.position} facing {normal}; probe: {WhyText}");
    }

    // A copy of one of the monitor's lit materials when it has one, else HDRP lit,
    // else the monitor's screen material; tinted gold.
    private static Material FrameMat(ManualCameraRenderer ms)
    {
        Material src = null;
        if (ms != null && ms.mesh != null)
            src = ms.mesh.sharedMaterials
                .Where((m, i) => i != ms.materialIndex && m != null && m.shader != null &&
                                 m.shader.name.Contains("Lit") && !m.shader.name.Contains("Unlit"))
                .FirstOrDefault();
        Material mat;
        if (src != null) mat = new Material(src);
        else
        {
            var lit = Shader.Find("HDRP/Lit");
            mat = lit != null ? new Material(lit) : new Material(ms.onScreenMat);
        }
        mat.name = "CrewAwards.PlaqueFrame";
        var base_ = new Color(0.55f, 0.4f, 0.17f);  // gold
        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", base_);
        if (mat.HasProperty("_Color")) mat.SetColor("_Color", base_);
        if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", 0.6f);
        if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", 0.45f);
        return mat;
    }

    // A copy of the monitor's screen material with every render-texture slot pointed
    // at the prerendered face.
    private static Material FaceMat(ManualCameraRenderer ms, Texture2D tex)
    {
        var mat = new Material(ms.onScreenMat) { name = "CrewAwards.PlaqueFace" };
        bool any = false;
        foreach (var p in mat.GetTexturePropertyNames())
            if (mat.GetTexture(p) is RenderTexture)
            {
                mat.SetTexture(p, tex);
                any = true;
            }
        if (!any) mat.mainTexture = tex;
        if (mat.HasProperty("_UnlitColor")) mat.SetColor("_UnlitColor", new Color(0.5f, 0.5f, 0.5f, 1f));
        if (mat.HasProperty("_EmissiveColor")) mat.SetColor("_EmissiveColor", Color.black);
        return mat;
    }

    // Render the plaque to a texture: a screen-space-camera canvas on its own layer,
    // seen by a throwaway HDRP camera that renders only that layer into a 640x480
    // render texture, which is then copied into a mipmapped texture.
    private static Texture2D RenderFace(AwardsResult r, string name)
    {
        var rt = new RenderTexture(640, 480, 24, RenderTextureFormat.ARGB32);
        rt.Create();

        var camGo = new GameObject("CrewAwards.PlaqueFace") { layer = Layer };
        camGo.transform.position = Spot;
        var cam = camGo.AddComponent<Camera>();
        cam.enabled = false;
        cam.clearFlags = CameraClearFlags.SolidColor;
        var paper = new Color(0.12f, 0.075f, 0.045f);
        cam.backgroundColor = paper;
        cam.cullingMask = 1 << Layer;
        cam.orthographic = true;
        cam.orthographicSize = 1f;
        cam.nearClipPlane = 0.01f;
        cam.farClipPlane = 10f;
        cam.targetTexture = rt;
        var hd = camGo.AddComponent<HDAdditionalCameraData>();
        hd.clearColorMode = HDAdditionalCameraData.ClearColorMode.Color;
        hd.backgroundColorHDR = paper;
        hd.volumeLayerMask = 0;

        var canvasGo = new GameObject("Canvas") { layer = Layer };
        canvasGo.transform.SetParent(camGo.transform, false);
        var canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = cam;
        canvas.planeDistance = 1f;
        var scaler = canvasGo.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(640, 480);

        var root = canvasGo.transform;
        var gold = new Color(0.93f, 0.74f, 0.36f);
        var cream = new Color(1f, 0.93f, 0.78f);
        var font = Reel.Font();

        var border = Reel.Img(root, "Border", gold,
            Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(-36, -36));
        Reel.Img(border.transform, "Inner", paper,
            Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(-8, -8));

        var star = Reel.Raw(root, "Star", new Vector2(0.5f, 1f), new Vector2(0, -88), new Vector2(84, 84), gold);
        star.texture = Icons.Get("star");
        Reel.Text(root, "Title", font, 40, gold, TextAlignmentOptions.Center,
            new Vector2(0.5f, 0.5f), new Vector2(0, 74), new Vector2(560, 50), true, 24);
        Reel.Text(root, "Name", font, 84, cream, TextAlignmentOptions.Center,
            new Vector2(0.5f, 0.5f), new Vector2(0, -6), new Vector2(560, 100), true, 30);
        Reel.Text(root, "Quota", font, 30, gold, TextAlignmentOptions.Center,
            new Vector2(0.5f, 0.5f), new Vector2(0, -86), new Vector2(560, 40), true, 18);
        Reel.Text(root, "Company", font, 22, gold, TextAlignmentOptions.Center,
            new Vector2(0.5f, 0f), new Vector2(0, 52), new Vector2(400, 30), true, 14);

        var texts = canvasGo.GetComponentsInChildren<TextMeshProUGUI>();
        texts[0].text = r.Solo ? "QUOTA REPORT" : "EMPLOYEE OF THE QUOTA";
        texts[1].text = name;
        texts[2].text = $"Quota {r.QuotaIndex + 1}  -  {Awards.Money(r.Collected)} / {Awards.Money(r.Quota)}";
        texts[3].text = "THE COMPANY";

        Reel.SetLayer(camGo.transform, Layer);
        Canvas.ForceUpdateCanvases();
        foreach (var t in texts) t.ForceMeshUpdate();
        cam.Render();
        cam.Render();

        var prev = RenderTexture.active;
        RenderTexture.active = rt;
        var tex = new Texture2D(640, 480, TextureFormat.RGB24, true) { name = "CrewAwards.PlaqueFace" };
        tex.filterMode = FilterMode.Trilinear;
        tex.anisoLevel = 4;
        tex.ReadPixels(new Rect(0, 0, 640, 480), 0, 0);
        tex.Apply(true);
        RenderTexture.active = prev;
        cam.targetTexture = null;
        rt.Release();
        Object.Destroy(rt);
        Object.Destroy(camGo);
        return tex;
    }

    // The world centre of the monitor's screen sub-mesh, or of the whole monitor mesh
    // when that sub-mesh can't be found.
    internal static Vector3 ScreenCentre(ManualCameraRenderer ms)
    {
        var centre = ms.mesh.bounds.center;
        var mf = ms.mesh.GetComponent<MeshFilter>();
        if (mf != null && mf.sharedMesh != null && ms.materialIndex >= 0
            && ms.materialIndex < mf.sharedMesh.subMeshCount)
            centre = ms.mesh.transform.TransformPoint(mf.sharedMesh.GetSubMesh(ms.materialIndex).bounds.center);
        return centre;
    }

    // The ship axis, flattened, nearest in bearing to d.
    private static Vector3 Snap(Transform ship, Vector3 d)
    {
        d.y = 0;
        if (d.sqrMagnitude < 0.0001f) return ship.forward;
        var best = ship.forward;
        var bestDot = -2f;
        foreach (var axis in new[] { ship.forward, -ship.forward, ship.right, -ship.right })
        {
            var a = new Vector3(axis.x, 0, axis.z).normalized;
            var dd = Vector3.Dot(a, d.normalized);
            if (dd > bestDot) { bestDot = dd; best = a; }
        }
        return best;
    }

    // Searches beside the monitor, then beside the terminal, for a clear flat wall,
    // and as a last resort takes any wall hit near the monitor.
    private static bool FindSpot(StartOfRound sor, ManualCameraRenderer ms, out Vector3 pos, out Vector3 normal, out string where)
    {
        pos = normal = Vector3.zero;
        where = "";
        System.Array.Clear(Why, 0, Why.Length);
        InWay.Clear();
        var mask = sor.collidersAndRoomMaskAndDefault
                   | LayerMask.GetMask("Room", "Colliders", "Default", "InteractableObject",
                       "PlaceableShipObjects", "Props", "Railing");
        var shipCenter = sor.shipInnerRoomBounds != null ? sor.shipInnerRoomBounds.bounds.center : sor.elevatorTransform.position;

        if (ms != null && ms.mesh != null)
        {
            var centre = ScreenCentre(ms);
            var n = Snap(sor.elevatorTransform, shipCenter - centre);
            bool left;
            if (Probe(centre, n, 1.2f, 2.8f, mask, out pos, out normal, out left))
            {
                where = "wall " + (left ? "left" : "right") + " of the monitor";
                return true;
            }
        }
        var terminal = Object.FindObjectOfType<Terminal>();
        if (terminal != null)
        {
            var tc = terminal.transform.position + Vector3.up * 1.5f;
            var n = Snap(sor.elevatorTransform, shipCenter - tc);
            bool left;
            if (Probe(tc, n, 0.6f, 2f, mask, out pos, out normal, out left))
            {
                where = "wall " + (left ? "left" : "right") + " of the terminal";
                return true;
            }
        }
        if (ms != null && ms.mesh != null)
        {
            var centre = ScreenCentre(ms);
            normal = Snap(sor.elevatorTransform, shipCenter - centre);
            var right = Vector3.Cross(Vector3.up, normal).normalized;
            foreach (var off in new[] { 1.6f, -1.6f, 2f, -2f, 1.3f, -1.3f })
            {
                RaycastHit hit;
                if (Physics.Raycast(centre + right * off + Vector3.up * 0.2f + normal, -normal, out hit, 2f, mask, QueryTriggerInteraction.Ignore))
                {
                    pos = hit.point + normal * 0.01f;
                    where = $"beside the monitor, {off:+0.0;-0.0} m (no clear wall found)";
                    return true;
                }
            }
        }
        return false;
    }

    // Walks sideways along the wall on either side of c, at a few heights, and takes
    // the first point whose plaque-sized area is flat wall with nothing in the way.
    private static bool Probe(Vector3 c, Vector3 n, float from, float to, int mask,
                              out Vector3 pos, out Vector3 normal, out bool left)
    {
        normal = pos = Vector3.zero;
        left = true;
        var right = Vector3.Cross(Vector3.up, n).normalized;
        foreach (var side in new[] { 1, -1 })
            foreach (var v in new[] { 0.1f, 0.35f, -0.15f, 0.6f })
                for (var off = from; off <= to + 0.001f; off += 0.15f)
                {
                    var at = c + right * (side * off) + Vector3.up * v;
                    RaycastHit hit;
                    if (!Wall(at, n, mask, out hit))
                    {
                        Why[0]++;
                        continue;
                    }
                    if (Mathf.Abs(Vector3.Dot(hit.point - c, n)) > 0.6f) { Why[1]++; continue; }
                    // All four corners of the plate-sized area have to be wall, on one plane.
                    var flat = true;
                    foreach (var step in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(1, 1) })
                    {
                        RaycastHit hh;
                        if (!Wall(at + right * (step.x * 0.315f) + Vector3.up * (step.y * 0.245f),
                                n, mask, out hh) || Mathf.Abs(Vector3.Dot(hh.point - hit.point, n)) > 0.08f)
                        {
                            flat = false;
                            break;
                        }
                    }
                    if (!flat) { Why[2]++; continue; }
                    var p = hit.point + n * 0.08f;
                    var half = new Vector3(0.315f, 0.245f, 0.06f);
                    var overlaps = Physics.OverlapBox(p, half, Quaternion.LookRotation(-n, Vector3.up),
                        mask, QueryTriggerInteraction.Ignore);
                    if (overlaps.Length != 0)
                    {
                        Why[3]++;
                        if (overlaps[0] != null)
                        {
                            int have;
                            InWay[overlaps[0].name] = InWay.TryGetValue(overlaps[0].name, out have) ? have + 1 : 1;
                        }
                        continue;
                    }
                    pos = hit.point;
                    normal = n;
                    left = side > 0;
                    return true;
                }
        return false;
    }

    private static bool Wall(Vector3 at, Vector3 n, int mask, out RaycastHit hit)
    {
        if (Physics.Raycast(at + n * 1f, -n, out hit, 2f, mask, QueryTriggerInteraction.Ignore)
            && Vector3.Dot(hit.normal, n) > 0.85f) return true;
        return false;
    }
}
