using UnityEngine;
using UnityEngine.UI;

namespace CrewAwards;

// The overlay window: one picture on a tinted frame, either in the top-right corner or
// centred over a backdrop. Its own Canvas, kept across scene loads.
internal static class Hud
{
    static GameObject _go;
    static RawImage _img;
    static RectTransform _frame;
    static GameObject _backdrop;

    internal static bool Showing => _go != null && _go.activeSelf;
    internal static bool Centred { get; private set; }   // the last Show's placement, for a caller to restore

    // the picture on a tinted frame: 560 wide in the top-right corner, or 1100 wide centred
    // over the backdrop; the height follows the picture's aspect.
    internal static void Show(Texture tex, bool centred = false)
    {
        if (tex == null) return;
        if (!_go) Build();
        Centred = centred;
        float aspect = tex.height > 0 ? (float)tex.width / tex.height : 16f / 9f;
        float w = centred ? 1100f : 560f;
        float h = w / aspect;
        _backdrop.SetActive(centred);
        if (centred)
        {
            _frame.anchorMin = _frame.anchorMax = new Vector2(0.5f, 0.5f);
            _frame.pivot = new Vector2(0.5f, 0.5f);
            _frame.anchoredPosition = Vector2.zero;
        }
        else
        {
            _frame.anchorMin = _frame.anchorMax = new Vector2(1f, 1f);
            _frame.pivot = new Vector2(1f, 1f);
            _frame.anchoredPosition = new Vector2(-40f, -40f);
        }
        _frame.sizeDelta = new Vector2(w + 8f, h + 8f);
        _img.texture = tex;
        _go.SetActive(true);
    }

    internal static void Hide() { if (_go) _go.SetActive(false); }

    static void Build()
    {
        _go = new GameObject("CrewAwards.Hud");
        Object.DontDestroyOnLoad(_go);
        var can = _go.AddComponent<Canvas>();
        can.renderMode = RenderMode.ScreenSpaceOverlay;
        can.sortingOrder = 400;
        var scaler = _go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;
        // the centred page's backdrop, behind the frame
        _backdrop = new GameObject("Backdrop", typeof(RectTransform), typeof(Image));
        _backdrop.transform.SetParent(_go.transform, false);
        var bd = (RectTransform)_backdrop.transform;
        bd.anchorMin = Vector2.zero; bd.anchorMax = Vector2.one;
        bd.offsetMin = bd.offsetMax = Vector2.zero;
        var shade = _backdrop.GetComponent<Image>();
        shade.color = new Color(0.03f, 0.03f, 0.05f, 1f);
        shade.raycastTarget = false;
        _backdrop.SetActive(false);
        var frame = Reel.Img(_go.transform, "Frame", Reel.Dim, Vector2.one, Vector2.one, Vector2.one, Vector2.zero, Vector2.one);
        _frame = (RectTransform)frame.transform;
        _img = Reel.Raw(frame.transform, "Reel", new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero, Color.white);
        var rt = (RectTransform)_img.transform;
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(4f, 4f); rt.offsetMax = new Vector2(-4f, -4f);
        _go.SetActive(false);
    }
}
