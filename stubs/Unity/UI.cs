// Stand-in for Unity's UI (UnityEngine.UI): CanvasScaler, Graphic, MaskableGraphic, Image, RawImage, VertexHelper.
// It is a stand-in: nothing is drawn; a graphic marked dirty is rebuilt at the next StandIn.Frame into a
// VertexHelper that stays readable as Graphic.Populated.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// Rebuild runs OnPopulateMesh on a new VertexHelper, keeps it and clears the dirty flag; Image
    /// and RawImage draw the base quad.
    /// </summary>
    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize = 1 }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
    }

    public class VertexHelper
    {
        public readonly List<Vector3> Positions = new List<Vector3>();
        public readonly List<Color32> Colors = new List<Color32>();
        public readonly List<Vector2> Uvs = new List<Vector2>();
        public readonly List<int> Indices = new List<int>();

        public int currentVertCount => Positions.Count;

        public void Clear()
        {
            Positions.Clear(); Colors.Clear(); Uvs.Clear(); Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            Positions.Add(position); Colors.Add(color); Uvs.Add(uv0);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            Indices.Add(idx0); Indices.Add(idx1); Indices.Add(idx2);
        }
    }

    public abstract class Graphic : MonoBehaviour
    {
        protected static Texture2D s_WhiteTexture = White();

        private static Texture2D White()
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
            for (int y = 0; y < 4; y++) for (int x = 0; x < 4; x++) t.SetPixel(x, y, Color.white);
            return t;
        }

        internal bool verticesDirty;

        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public virtual Texture mainTexture => s_WhiteTexture;

        /// <summary>Stand-in only: the mesh of the last rebuild.</summary>
        public VertexHelper Populated { get; private set; }

        public virtual void SetVerticesDirty() { verticesDirty = true; }
        /// <summary>
        /// Does nothing here, where Unity queues a material rebuild.
        /// </summary>
        public virtual void SetMaterialDirty() { }

        // the graphic's rect as one quad in its colour
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = rectTransform.rect;
            vh.AddVert(new Vector2(r.xMin, r.yMin), color, new Vector2(0, 0));
            vh.AddVert(new Vector2(r.xMin, r.yMax), color, new Vector2(0, 1));
            vh.AddVert(new Vector2(r.xMax, r.yMax), color, new Vector2(1, 1));
            vh.AddVert(new Vector2(r.xMax, r.yMin), color, new Vector2(1, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        internal void Rebuild()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            Populated = vh;
            verticesDirty = false;
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        /// <summary>
        /// The sprite is not drawn: Image keeps the base quad, while Unity's Image meshes its
        /// sprite.
        /// </summary>
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
        public override Texture mainTexture => texture != null ? texture : s_WhiteTexture;
    }
}
