/*
 * Hangs a plaque for the quota's winner on a ship wall. Show only queues a report, and Tick,
 * called repeatedly, takes it up once the ship and monitor exist. The build is spread over three
 * successive calls: raycasts find a wall near the monitor or terminal, the face is rendered
 * offscreen into a texture, and a brass frame and a face quad are parented to the ship. All state
 * is static and shared: _stage and the _b fields carry the build between calls, while Current,
 * _shownKey and _shownR describe the plaque that is up. While a plaque is up, Follow checks the
 * monitor's ship-local position once a second and rebuilds when it has moved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HolidayShared;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

namespace CrewAwards
{
    internal static class Plaque
    {
        /// <summary>
        /// Sizes are in metres. The frame measures W + 2·Border by H + 2·Border, which is 0.63 by
        /// 0.49, the same footprint that Probe tests for flatness and clearance.
        /// </summary>
        internal const float W = 0.56f, H = 0.42f, Border = 0.035f, Depth = 0.03f;
        // Off-map spot where the plaque's face is rendered, away from the level.
        private static readonly Vector3 Spot = new Vector3(0f, 3100f, 0f);
        /// <summary>
        /// Every object of the face rig is put on this layer and the face camera culls to it alone,
        /// so the render shows only the canvas.
        /// </summary>
        private const int Layer = 5;

        internal static GameObject Current;
        internal static string Name = "", Where = "";
        internal static int TimesPlaced;

        /// <summary>
        /// Works as a one-slot queue: a second Show before Tick takes the first simply replaces it.
        /// </summary>
        private static AwardsResult _pending;
        private static bool _hasPending;

        // Built in stages, one per frame: find the wall, render the face, build the meshes.
        // _shownKey marks the plaque that is up; _bR..._bWhere carry the staged build between frames.
        private static string _shownKey;
        private static Texture2D _faceTex;
        private static int _stage;     // 0 idle, 1 find the wall, 2 render the face, 3 the meshes
        private static AwardsResult _bR;
        private static string _bName, _bKey, _bWhere;
        private static Vector3 _bPos, _bNormal;
        private static long _bMs;

        // Once placed, the plaque watches where the monitor sits in ship space and finds its
        // wall again when that has moved.
        private static AwardsResult _shownR;
        private static Vector3 _screenLocal;
        private static float _nextFollow;

        /// <summary>
        /// Remove also resets _stage, so a half-finished build is dropped together with any queued
        /// report.
        /// </summary>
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
            // During a build each call only advances one stage, so a report that arrives meanwhile
            // waits until the build finishes.
            if (_stage > 0) { Step(); return; }
            if (!_hasPending) { Follow(); return; }
            var sor = StartOfRound.Instance;
            // The queued report stays pending until the ship and its monitor exist.
            if (sor == null || sor.elevatorTransform == null || sor.mapScreen == null) return;
            _hasPending = false;
            var r = _pending; _pending = null;
            string name = Winner(r);
            // When there is no winner or the option is off, any earlier plaque is taken down, so a
            // quota without a winner clears the old one.
            if (name == null || !Plugin.ShowPlaque.Value) { if (Current != null) Host.Log("plaque taken down"); Remove(); return; }
            // The key is the zero-based quota index and the winner's name joined with a bar.
            string key = r.QuotaIndex + "|" + name;
            if (Current != null && _shownKey == key) return;   // already up; rebuilding would make the plaque jump
            Remove();
            _bR = r; _bName = name; _bKey = key; _bMs = 0L;
            _stage = 1;
            // The first stage runs at once within this call.
            Step();
        }

        private static void Step()
        {
            var sor = StartOfRound.Instance;
            // If the ship or monitor goes away mid-build, the build is abandoned.
            if (sor == null || sor.elevatorTransform == null || sor.mapScreen == null) { _stage = 0; return; }
            var sw = System.Diagnostics.Stopwatch.StartNew();
            string what;
            if (_stage == 1)
            {
                what = "spot";
                // Tick has already removed the previous plaque, so a failed search leaves no
                // plaque at all for this quota.
                if (!FindSpot(sor, sor.mapScreen, out _bPos, out _bNormal, out _bWhere))
                { Host.Log("plaque: no spot found; none this quota"); _stage = 0; return; }
                _stage = 2;
            }
            else if (_stage == 2)
            {
                what = "face";
                // Only one face texture is kept, and the previous one is destroyed before it is
                // replaced.
                if (_faceTex != null) UnityEngine.Object.Destroy(_faceTex);
                _faceTex = RenderFace(_bR, _bName);
                _stage = 3;
            }
            else
            {
                what = "meshes";
                Build(_bR, _bName, _bPos, _bNormal, _bWhere);
                _shownKey = _bKey;
                _stage = 0;
                _shownR = _bR;
                // Records the screen centre in ship-local space as the baseline that Follow
                // compares against.
                _screenLocal = sor.elevatorTransform.InverseTransformPoint(ScreenCentre(sor.mapScreen));
            }
            // _bMs adds up the time of every stage across calls and is reset to 0 when a build
            // starts in Tick.
            _bMs += sw.ElapsedMilliseconds;
            Host.Log("plaque " + what + ": " + sw.ElapsedMilliseconds + " ms" + (_stage == 0 ? " (build total " + _bMs + " ms)" : ""));
        }

        // A report that changes after the plaque is up rebuilds the plaque from that report.
        internal static void Reface()
        {
            if (_hasPending) return;   // Show() is already on its way and re-reads the report
            // Takes the report from a build in progress, or else from the plaque that is up.
            // Remove clears _shownKey, so the same key no longer blocks a rebuild in Tick.
            var r = _stage > 0 ? _bR : (Current != null ? _shownR : null);
            if (r == null || r.Solo) return;
            Remove();
            Show(r);
        }

        private static void Follow()
        {
            // Throttled to one check per second of real time.
            if (Current == null || _shownR == null || Time.realtimeSinceStartup < _nextFollow) return;
            _nextFollow = Time.realtimeSinceStartup + 1f;
            var sor = StartOfRound.Instance;
            if (sor == null || sor.elevatorTransform == null || sor.mapScreen == null || sor.mapScreen.mesh == null) return;
            Vector3 hereLocal = sor.elevatorTransform.InverseTransformPoint(ScreenCentre(sor.mapScreen));
            if ((hereLocal - _screenLocal).sqrMagnitude < 0.0625f) return;   // screen has not moved more than 25 cm
            Host.Log("plaque: the ship's walls moved; finding its wall again");
            // The report is saved first because Remove clears _shownR.
            var r = _shownR;
            Remove();
            Show(r);
        }

        /// <summary>
        /// Gives a name only for met, non-final reports: the employee pick's name, or for a solo
        /// report the first pick's name. Null means no plaque.
        /// </summary>
        internal static string Winner(AwardsResult r)
        {
            if (r == null || r.Final || r.Closed != "met") return null;
            var e = r.Picks.FirstOrDefault(p => p.Id == "employee");
            if (e != null) return e.NameText;
            return r.Solo && r.Picks.Count > 0 ? r.Picks[0].NameText : null;
        }

        /// <summary>
        /// Cancels any staged build as well, but leaves _faceTex in place for Step to destroy on
        /// the next render.
        /// </summary>
        internal static void Remove()
        {
            _stage = 0;
            // The two materials made in Build go with the plaque.
            if (Current != null) { foreach (var mr in Current.GetComponentsInChildren<MeshRenderer>()) UnityEngine.Object.Destroy(mr.sharedMaterial); UnityEngine.Object.Destroy(Current); }
            Current = null; Name = ""; Where = ""; _shownKey = null; _shownR = null;
        }

        private static void Build(AwardsResult r, string name, Vector3 pos, Vector3 normal, string where)
        {
            var sor = StartOfRound.Instance;
            var ms = sor.mapScreen;

            var root = new GameObject("CrewAwards.Plaque");
            // The frame is 0.03 deep, so a centre 0.019 off the wall puts its back face 0.004 from
            // the wall. LookRotation(-normal) turns the local +Z axis into the wall.
            root.transform.SetPositionAndRotation(pos + normal * 0.019f, Quaternion.LookRotation(-normal, Vector3.up));
            // The world pose is kept while parenting, so the plaque then moves with the ship.
            root.transform.SetParent(sor.elevatorTransform, true);

            var frame = GameObject.CreatePrimitive(PrimitiveType.Cube);
            frame.name = "Frame";
            // The colliders are removed so the plaque neither blocks players nor gets in the way
            // of later wall probes.
            UnityEngine.Object.Destroy(frame.GetComponent<Collider>());
            frame.transform.SetParent(root.transform, false);
            frame.transform.localScale = new Vector3(W + Border * 2, H + Border * 2, Depth);
            frame.GetComponent<MeshRenderer>().sharedMaterial = FrameMat(ms);

            var face = GameObject.CreatePrimitive(PrimitiveType.Quad);
            face.name = "Face";
            UnityEngine.Object.Destroy(face.GetComponent<Collider>());
            face.transform.SetParent(root.transform, false);
            // The face sits 0.002 in front of the frame's front surface, at half the depth plus
            // 0.002 toward the room.
            face.transform.localPosition = new Vector3(0f, 0f, -(Depth / 2f + 0.002f));
            face.transform.localScale = new Vector3(W, H, 1f);
            face.GetComponent<MeshRenderer>().sharedMaterial = FaceMat(ms, _faceTex);

            Current = root; Name = name; Where = where; TimesPlaced++;
            Host.Log("plaque up: " + name + ", quota " + (r.QuotaIndex + 1) + ", " + where + " at " + root.transform.position + " facing " + normal + "; probe: " + WhyText);
        }

        // A lit material from the monitor's own mesh, else HDRP/Lit by hand, tinted brass.
        private static Material FrameMat(ManualCameraRenderer ms)
        {
            Material basis = null;
            // Picks the first lit material on the monitor mesh that is not the screen's own slot,
            // matching "Lit" but excluding "Unlit".
            if (ms != null && ms.mesh != null)
                basis = ms.mesh.sharedMaterials.Where((m, i) => i != ms.materialIndex && m != null && m.shader != null && m.shader.name.Contains("Lit") && !m.shader.name.Contains("Unlit")).FirstOrDefault();
            // Falls back in order: a copy of that material, then HDRP/Lit, then the screen
            // material.
            Material mat = basis != null ? new Material(basis) : (Shader.Find("HDRP/Lit") is Shader s && s != null ? new Material(s) : new Material(ms.onScreenMat));
            mat.name = "CrewAwards.PlaqueFrame";
            Color c = new Color(0.55f, 0.40f, 0.17f);
            // Each property is checked first because different shaders name colour, metal and
            // smoothness differently.
            if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", c);
            if (mat.HasProperty("_Color")) mat.SetColor("_Color", c);
            if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", 0.6f);
            if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", 0.45f);
            return mat;
        }

        private static Material FaceMat(ManualCameraRenderer ms, Texture2D tex)
        {
            // Starts from a copy of the screen material. Every texture slot that holds a
            // RenderTexture is pointed at the baked face instead, and mainTexture is used when
            // there is none.
            var m = new Material(ms.onScreenMat) { name = "CrewAwards.PlaqueFace" };
            bool set = false;
            foreach (var prop in m.GetTexturePropertyNames())
                if (m.GetTexture(prop) is RenderTexture) { m.SetTexture(prop, tex); set = true; }
            if (!set) m.mainTexture = tex;
            // The mid-grey unlit tint scales the baked colours to half, and black emission keeps
            // the face from glowing.
            Color tint = new Color(0.5f, 0.5f, 0.5f, 1f);
            if (m.HasProperty("_UnlitColor")) m.SetColor("_UnlitColor", tint);
            if (m.HasProperty("_EmissiveColor")) m.SetColor("_EmissiveColor", Color.black);
            return m;
        }

        private static Texture2D RenderFace(AwardsResult r, string name)
        {
            // 640×480 is 4:3, the same as the face quad's 0.56×0.42.
            const int TW = 640, TH = 480;
            var rt = new RenderTexture(TW, TH, 24, RenderTextureFormat.ARGB32);
            rt.Create();
            // The rig sits at the off-map Spot so the level does not show in the render.
            var go = new GameObject("CrewAwards.PlaqueFace") { layer = Layer };
            go.transform.position = Spot;
            var cam = go.AddComponent<Camera>();
            // Disabled, so it renders only on the explicit Render calls below.
            cam.enabled = false;
            cam.clearFlags = CameraClearFlags.SolidColor;
            Color bg = new Color(0.12f, 0.075f, 0.045f);
            cam.backgroundColor = bg;
            cam.cullingMask = 1 << Layer;
            cam.orthographic = true;
            cam.orthographicSize = 1f;
            cam.nearClipPlane = 0.01f;
            cam.farClipPlane = 10f;
            cam.targetTexture = rt;
            var hd = go.AddComponent<HDAdditionalCameraData>();
            hd.clearColorMode = HDAdditionalCameraData.ClearColorMode.Color;
            hd.backgroundColorHDR = bg;
            // HDRP takes its clear colour from this component, and a volume mask of 0 keeps volume
            // overrides out of the render.
            hd.volumeLayerMask = 0;
            var cgo = new GameObject("Canvas") { layer = Layer };
            cgo.transform.SetParent(go.transform, false);
            var canvas = cgo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = cam;
            // One unit in front of the camera, inside its 0.01 to 10 clip range.
            canvas.planeDistance = 1f;
            var scaler = cgo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(TW, TH);
            Transform root = cgo.transform;
            Color gold = new Color(0.93f, 0.74f, 0.36f);
            Color cream = new Color(1f, 0.93f, 0.78f);
            TMP_FontAsset f = Reel.Font();
            var border = Reel.Img(root, "Border", gold, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(-36f, -36f));
            Reel.Img(border.transform, "Inner", bg, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(-8f, -8f));
            var star = Reel.Raw(root, "Star", new Vector2(0.5f, 1f), new Vector2(0f, -88f), new Vector2(84f, 84f), gold);
            star.texture = Icons.Get("star");
            Reel.Text(root, "Title", f, 40f, gold, TextAlignmentOptions.Center, new Vector2(0.5f, 0.5f), new Vector2(0f, 74f), new Vector2(560f, 50f), true, 24f);
            Reel.Text(root, "Name", f, 84f, cream, TextAlignmentOptions.Center, new Vector2(0.5f, 0.5f), new Vector2(0f, -6f), new Vector2(560f, 100f), true, 30f);
            Reel.Text(root, "Quota", f, 30f, gold, TextAlignmentOptions.Center, new Vector2(0.5f, 0.5f), new Vector2(0f, -86f), new Vector2(560f, 40f), true, 18f);
            Reel.Text(root, "Company", f, 22f, gold, TextAlignmentOptions.Center, new Vector2(0.5f, 0f), new Vector2(0f, 52f), new Vector2(400f, 30f), true, 14f);
            // The indices below assume the four texts come back in the order they were added:
            // title, name, quota, company.
            var texts = cgo.GetComponentsInChildren<TextMeshProUGUI>();
            // A report that is not solo reaches here only when Winner found an employee pick, so
            // First finds one.
            texts[0].text = r.Solo ? "QUOTA REPORT" : Xmas.Title(r.Picks.First(p => p.Id == "employee").Def);
            texts[1].text = name;
            texts[2].text = "Quota " + (r.QuotaIndex + 1) + "  -  " + Awards.Money(r.Collected) + " / " + Awards.Money(r.Quota);
            texts[3].text = "THE COMPANY";
            // Set after all children exist, so the whole rig is on the culled layer.
            Reel.SetLayer(go.transform, Layer);
            // The render happens within this call, before any frame update, so layout and text
            // meshes are built by hand first.
            Canvas.ForceUpdateCanvases();
            foreach (var t in texts) t.ForceMeshUpdate();
            cam.Render();
            cam.Render();
            // ReadPixels copies from the active render texture, and the previous one is restored
            // afterwards.
            var prev = RenderTexture.active;
            RenderTexture.active = rt;
            // The texture has mipmaps, trilinear filtering and anisotropy because the plaque is
            // often viewed at an angle. Apply(true) rebuilds the mip levels.
            var tex = new Texture2D(TW, TH, TextureFormat.RGB24, true) { name = "CrewAwards.PlaqueFace" };
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 4;
            tex.ReadPixels(new Rect(0, 0, TW, TH), 0, 0);
            tex.Apply(true);
            RenderTexture.active = prev;
            // Only the Texture2D outlives this method; the render texture and the camera rig are
            // released here.
            cam.targetTexture = null;
            rt.Release();
            UnityEngine.Object.Destroy(rt);
            UnityEngine.Object.Destroy(go);
            return tex;
        }

        // Where to hang the plaque: a clear, flat wall beside the monitor, else beside the
        // terminal, else any wall hit beside the monitor.
        private static bool FindSpot(StartOfRound sor, ManualCameraRenderer ms, out Vector3 pos, out Vector3 normal, out string where)
        {
            pos = normal = Vector3.zero; where = "";
            // The rejection counts are cleared so the log describes only this search.
            Array.Clear(Why, 0, Why.Length); InWay.Clear();
            int mask = sor.collidersAndRoomMaskAndDefault | LayerMask.GetMask("Room", "Colliders", "Default", "InteractableObject", "PlaceableShipObjects", "Props", "Railing");
            // The room centre decides which way the chosen wall faces.
            Vector3 roomCentre = sor.shipInnerRoomBounds != null ? sor.shipInnerRoomBounds.bounds.center : sor.elevatorTransform.position;

            // Beside the monitor, facing the room along the nearest ship axis.
            if (ms != null && ms.mesh != null)
            {
                Vector3 c = ScreenCentre(ms);
                Vector3 n = Snap(sor.elevatorTransform, roomCentre - c);
                // Beside the monitor the search covers 1.2 to 2.8 m to each side. Beside the
                // terminal it covers 0.6 to 2.0 m, starting 1.5 m above the terminal's origin.
                if (Probe(c, n, 1.2f, 2.8f, mask, out pos, out normal, out var left)) { where = "wall " + (left ? "left" : "right") + " of the monitor"; return true; }
            }

            var term = UnityEngine.Object.FindObjectOfType<Terminal>();
            if (term != null)
            {
                Vector3 c = term.transform.position + Vector3.up * 1.5f;
                Vector3 n = Snap(sor.elevatorTransform, roomCentre - c);
                if (Probe(c, n, 0.6f, 2.0f, mask, out pos, out normal, out var left)) { where = "wall " + (left ? "left" : "right") + " of the terminal"; return true; }
            }

            // Last resort: any wall hit beside the monitor.
            if (ms != null && ms.mesh != null)
            {
                Vector3 c = ScreenCentre(ms);
                normal = Snap(sor.elevatorTransform, roomCentre - c);
                // Each ray starts 1 m into the room and 20 cm up, then casts 2 m back toward the
                // wall. Offsets are tried in the listed order, and there is no flatness or
                // clearance test. The normal stays the snapped axis, not the hit normal.
                Vector3 right = Vector3.Cross(Vector3.up, normal).normalized;
                foreach (float off in new[] { 1.6f, -1.6f, 2f, -2f, 1.3f, -1.3f })
                    if (Physics.Raycast(c + right * off + Vector3.up * 0.20f + normal * 1f, -normal, out var hit, 2f, mask, QueryTriggerInteraction.Ignore))
                    { pos = hit.point + normal * 0.01f; where = "beside the monitor, " + off.ToString("+0.0;-0.0") + " m (no clear wall found)"; return true; }
            }

            // Step logs this result and no plaque goes up this quota.
            return false;
        }

        /// <summary>
        /// Uses the whole mesh's centre unless the screen's material index names a submesh. That
        /// submesh's local bounds centre is then moved to world space, so the point is the screen,
        /// not the monitor body.
        /// </summary>
        internal static Vector3 ScreenCentre(ManualCameraRenderer ms)
        {
            Vector3 c = ms.mesh.bounds.center;
            var mf = ms.mesh.GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null && ms.materialIndex >= 0 && ms.materialIndex < mf.sharedMesh.subMeshCount)
                c = ms.mesh.transform.TransformPoint(mf.sharedMesh.GetSubMesh(ms.materialIndex).bounds.center);
            return c;
        }

        // Snap the direction from the screen to the room onto the nearest of the ship's four
        // level axes.
        private static Vector3 Snap(Transform ship, Vector3 d)
        {
            // Only the horizontal part counts. A near-zero direction falls back to the ship's
            // forward.
            d.y = 0f;
            if (d.sqrMagnitude < 1e-4f) return ship.forward;
            // -2 is below any dot product, so the first axis always takes the lead.
            Vector3 best = ship.forward; float bestDot = -2f;
            // With axes aligned to the world and d = (0.9, 0, -0.3), the normalized d is about
            // (0.95, -0.32). That dots 0.95 with right against 0.32 with -forward, so right is
            // chosen.
            foreach (var a in new[] { ship.forward, -ship.forward, ship.right, -ship.right })
            {
                var f = new Vector3(a.x, 0f, a.z).normalized;
                float dd = Vector3.Dot(f, d.normalized);
                if (dd > bestDot) { bestDot = dd; best = f; }
            }
            return best;
        }

        // Counts of why probed spots were rejected, for the log.
        internal static readonly int[] Why = new int[4];
        /// <summary>
        /// Why counts, in order, no wall, off-plane, not flat and blocked. InWay counts, by name,
        /// the first collider found in the way.
        /// </summary>
        internal static readonly Dictionary<string, int> InWay = new Dictionary<string, int>();
        internal static string WhyText => "no wall " + Why[0] + ", off-plane " + Why[1] + ", not flat " + Why[2] + ", blocked " + Why[3]
            + (InWay.Count > 0 ? " (" + string.Join(", ", InWay.Select(kv => kv.Key + " x" + kv.Value)) + ")" : "");

        /// <summary>
        /// Tries the positive right-vector side first, then four heights, then distances outward in
        /// 0.15 m steps. From 1.2 to 2.8 that gives 1.2 through 2.7, which is 11 distances and up
        /// to 88 candidates. The 0.001 absorbs float drift in the sum.
        /// </summary>
        private static bool Probe(Vector3 c, Vector3 n, float from, float to, int mask, out Vector3 pos, out Vector3 normal, out bool left)
        {
            pos = normal = Vector3.zero; left = true;
            Vector3 right = Vector3.Cross(Vector3.up, n).normalized;
            foreach (int sign in new[] { 1, -1 })
                foreach (float hUp in new[] { 0.1f, 0.35f, -0.15f, 0.6f })
                    for (float d = from; d <= to + 0.001f; d += 0.15f)
                    {
                        Vector3 at = c + right * (sign * d) + Vector3.up * hUp;
                        if (!Wall(at, n, mask, out var hit)) { Why[0]++; continue; }
                        if (Mathf.Abs(Vector3.Dot(hit.point - c, n)) > 0.6f) { Why[1]++; continue; }   // too far off the screen's own plane
                        bool flat = true;
                        // All four corners of the 0.63×0.49 frame footprint must hit the wall
                        // within 8 cm of depth of the centre hit.
                        foreach (var o in new[] { new Vector2(-1f, -1f), new Vector2(1f, -1f), new Vector2(-1f, 1f), new Vector2(1f, 1f) })
                        {
                            if (!Wall(at + right * (o.x * (0.630f / 2f)) + Vector3.up * (o.y * (0.490f / 2f)), n, mask, out var h2)
                                || Mathf.Abs(Vector3.Dot(h2.point - hit.point, n)) > 0.08f) { flat = false; break; }
                        }
                        if (!flat) { Why[2]++; continue; }
                        // The box spans 0.02 to 0.14 m in front of the hit, so a flat wall itself
                        // does not overlap it. Any non-trigger collider inside rejects the spot.
                        Vector3 centre = hit.point + n * 0.08f, half = new Vector3(0.630f / 2f, 0.490f / 2f, 0.06f);
                        var overlaps = Physics.OverlapBox(centre, half, Quaternion.LookRotation(-n, Vector3.up), mask, QueryTriggerInteraction.Ignore);
                        if (overlaps.Length > 0)
                        {
                            Why[3]++;
                            if (overlaps[0] != null) InWay[overlaps[0].name] = InWay.TryGetValue(overlaps[0].name, out var q) ? q + 1 : 1;
                            continue;
                        }
                        // left is reported true for the first side tried, the positive right
                        // vector.
                        pos = hit.point; normal = n; left = sign > 0; return true;
                    }
            return false;
        }

        private static bool Wall(Vector3 at, Vector3 n, int mask, out RaycastHit hit)
        {
            // The ray starts 1 m in front along n and runs 2 m, so it finds surfaces up to 1 m on
            // either side of the point. Hits whose normal is more than about 32° from n (dot 0.85)
            // are rejected.
            if (Physics.Raycast(at + n * 1f, -n, out hit, 2f, mask, QueryTriggerInteraction.Ignore) && Vector3.Dot(hit.normal, n) > 0.85f) return true;
            return false;
        }
    }
}
