using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The mesh every view carries: one quad over its NewGUIComponent's clipped rect that shows a
/// sprite, tinted and with the mesh alpha, and the view's text laid out with a BitmapFont at an
/// anchor, in the mesh of a child "Text" object whose material samples the font's page. GUI
/// positions are pixels with y down; the GUI point (x, y) becomes the vertex (x, 0, -y), the plane of
/// AtlasLoader's quads, which leaves local y to the depth that ViewImpl gives each view.
/// </summary>
public class NewGUIRectMesh : NewGUIMesh {

    public AtlasLoader loader;

    [SerializeField] BitmapFont font;
    [SerializeField] TextAnchor anchor = TextAnchor.UpperLeft;

    /// <summary>
    /// A quad in GUI pixels and its UV rect, stored top edge first like the GUI rect: y is the top
    /// v and height is negative, so each corner of xy maps to the same corner of uv.
    /// </summary>
    struct Quad {
        public Rect xy;
        public Rect uv;
    }

    string text = string.Empty;
    Color tint = Color.white;
    float meshAlpha = 1f;
    Texture spriteTexture;
    Rect spriteUV;
    bool stale;

    NewGUIComponent component;
    MeshFilter textFilter;
    List<Quad> spriteQuads = new List<Quad>();
    List<Quad> glyphQuads = new List<Quad>();
    static Texture2D whiteTexture;

    /// <summary>
    /// The sprite quad, four vertices, top-left first, or none when the view is hidden or clipped
    /// away.
    /// </summary>
    public Mesh mesh { get; private set; }

    /// <summary>
    /// The laid-out glyphs, four vertices each in the order of the mesh's quad.
    /// </summary>
    public Mesh textMesh { get; private set; }

    public BitmapFont Font {
        get { return font; }
        set { font = value; stale = true; }
    }

    public TextAnchor Anchor {
        get { return anchor; }
        set { anchor = value; stale = true; }
    }

    public void SetText(string newText) {
        text = newText ?? string.Empty;
        stale = true;
    }

    public void SetTintColor(Color color) {
        tint = color;
        stale = true;
    }

    /// <summary>
    /// Multiplies the alpha of both the sprite and the text.
    /// </summary>
    public void SetMeshAlpha(float alpha) {
        meshAlpha = alpha;
        stale = true;
    }

    /// <summary>
    /// Looks the sprite up in the loader's atlas by the path, then by its file name, each as given
    /// and with ".png" (TexturePacker names frames after their files). A sprite the atlas doesn't
    /// hold is loaded as a texture of its own from Resources; if that fails too the view keeps what
    /// it showed.
    /// </summary>
    public void LoadResourceSprite(string path) {
        if (loader != null) {
            loader.EnsureLoadedAndPreparedForUse();
            string fileName = Path.GetFileName(path);
            foreach (string frameName in new string[] { path, path + ".png", fileName, fileName + ".png" }) {
                AtlasLoader.UITextureInfo info;
                if (TryAtlasFrame(frameName, out info)) {
                    EnsureParts();
                    renderer.sharedMaterial = loader.material;
                    SetSprite(loader.material.mainTexture, loader.GenerateUVRectForTextureInfo(info));
                    return;
                }
            }
        }
        Texture2D texture = Resources.Load(path, typeof(Texture2D)) as Texture2D;
        if (texture == null) {
            Debug.LogWarning("Sprite not found in the atlas or in Resources: " + path);
            return;
        }
        LoadResourceSprite(texture, path);
    }

    /// <summary>
    /// Shows the whole texture. The renderer gets its own copy of its material with this texture,
    /// so the atlas material that other views share is left alone.
    /// </summary>
    public void LoadResourceSprite(Texture2D texture, string name) {
        EnsureParts();
        Material source = loader != null && loader.material != null ? loader.material : renderer.sharedMaterial;
        if (source != null) {
            Material material = new Material(source);
            material.name = name;
            material.mainTexture = texture;
            renderer.sharedMaterial = material;
        }
        SetSprite(texture, new Rect(0, 0, 1, 1));
    }

    public override bool HasBeenModifiedThisFrame() {
        EnsureParts();
        return stale || component.HasBeenModifiedThisFrame();
    }

    public override void UpdateMesh() {
        EnsureParts();
        stale = false;
        spriteQuads.Clear();
        glyphQuads.Clear();
        if (component.visible) {
            Rect bounds = component.AbsoluteBounds();
            // Without a sprite the quad samples a single corner texel: it shows as the tint alone.
            AddQuad(spriteQuads, bounds, spriteTexture != null ? spriteUV : new Rect(0, 0, 0, 0));
            LayOutText(bounds);
        }
        Fill(mesh, spriteQuads, SpriteColor());
        Fill(textMesh, glyphQuads, TextColor());
        UpdateTextMaterial();
    }

    /// <summary>
    /// In the OnGUI draw mode UnityImpl draws the same quads as GUI textures, view by view in render
    /// order, so the draws match the meshes.
    /// </summary>
    public void DrawOnGUI() {
        DrawQuads(spriteQuads, spriteTexture != null ? spriteTexture : WhiteTexture(), SpriteColor());
        if (font != null) {
            DrawQuads(glyphQuads, font.PageTexture, TextColor());
        }
    }

    /// <summary>
    /// Components are looked up on first use, because NewGUIMesh builds the mesh in Awake. The
    /// mesh filter, renderer and text child are added when the object lacks them; an existing
    /// "Text" child, as a copied view brings along, is reused.
    /// </summary>
    void EnsureParts() {
        if (component == null) {
            component = GetComponent<NewGUIComponent>();
        }
        if (mesh == null) {
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter == null) {
                meshFilter = gameObject.AddComponent<MeshFilter>();
            }
            if (GetComponent<MeshRenderer>() == null) {
                gameObject.AddComponent<MeshRenderer>();
            }
            mesh = new Mesh();
            meshFilter.sharedMesh = mesh;
        }
        if (textFilter == null) {
            Transform textChild = transform.Find("Text");
            if (textChild == null) {
                textChild = new GameObject("Text").transform;
                textChild.parent = transform;
                // A little toward the side where subviews stack, so the text lies over its own
                // sprite.
                textChild.localPosition = new Vector3(0, -0.001f, 0);
                textChild.localRotation = Quaternion.identity;
                textChild.localScale = Vector3.one;
            }
            textFilter = textChild.GetComponent<MeshFilter>();
            if (textFilter == null) {
                textFilter = textChild.gameObject.AddComponent<MeshFilter>();
            }
            if (textChild.GetComponent<MeshRenderer>() == null) {
                textChild.gameObject.AddComponent<MeshRenderer>();
            }
            textMesh = new Mesh();
            textFilter.sharedMesh = textMesh;
        }
    }

    bool TryAtlasFrame(string frameName, out AtlasLoader.UITextureInfo info) {
        try {
            info = loader.TextureInfoForFilename(frameName);
            return true;
        } catch (Exception) {
            // An unknown name, or an atlas that could not load.
            info = new AtlasLoader.UITextureInfo();
            return false;
        }
    }

    /// <summary>
    /// uv is a texture rect with y up, as AtlasLoader and BitmapFont give it.
    /// </summary>
    void SetSprite(Texture texture, Rect uv) {
        spriteTexture = texture;
        spriteUV = TopFirst(uv);
        stale = true;
    }

    /// <summary>
    /// Each line is placed by itself at the font's own size: the anchor's column aligns it left,
    /// centred or right in the bounds, and its row places the block of lines at the top, middle or
    /// bottom. TextAnchor runs row by row, UpperLeft to LowerRight.
    /// </summary>
    void LayOutText(Rect bounds) {
        if (font == null || text.Length == 0) {
            return;
        }
        int column = (int)anchor % 3;
        int row = (int)anchor / 3;
        string[] lines = text.Split('\n');
        float y = bounds.y + (bounds.height - lines.Length * font.LineHeight) * row / 2f;
        foreach (string line in lines) {
            float width = font.Layout(Vector2.zero, line, font.Size, null).x;
            float x = bounds.x + (bounds.width - width) * column / 2f;
            font.Layout(new Vector2(x, y), line, font.Size, delegate(Rect glyphRect, Rect glyphUV) {
                AddQuad(glyphQuads, glyphRect, TopFirst(glyphUV));
            });
            y += font.LineHeight;
        }
    }

    /// <summary>
    /// Clips the quad by the component's clipping ancestors; a quad clipped away is left out.
    /// </summary>
    void AddQuad(List<Quad> quads, Rect xy, Rect uv) {
        Rect clipped = component.ClippedXYRect(xy);
        if (clipped.width <= 0 || clipped.height <= 0) {
            return;
        }
        Quad quad = new Quad();
        quad.xy = clipped;
        quad.uv = component.ClippedUVRect(xy, uv);
        quads.Add(quad);
    }

    /// <summary>
    /// Corners go top-left, bottom-left, bottom-right, top-right, with AtlasLoader's triangles.
    /// </summary>
    static void Fill(Mesh target, List<Quad> quads, Color color) {
        Vector3[] vertices = new Vector3[quads.Count * 4];
        Vector2[] uvs = new Vector2[quads.Count * 4];
        Color[] colors = new Color[quads.Count * 4];
        int[] triangles = new int[quads.Count * 6];
        for (int i = 0; i < quads.Count; i++) {
            Rect xy = quads[i].xy;
            Rect uv = quads[i].uv;
            int v = i * 4;
            vertices[v] = Vertex(xy.xMin, xy.yMin);
            vertices[v + 1] = Vertex(xy.xMin, xy.yMax);
            vertices[v + 2] = Vertex(xy.xMax, xy.yMax);
            vertices[v + 3] = Vertex(xy.xMax, xy.yMin);
            uvs[v] = new Vector2(uv.xMin, uv.yMin);
            uvs[v + 1] = new Vector2(uv.xMin, uv.yMax);
            uvs[v + 2] = new Vector2(uv.xMax, uv.yMax);
            uvs[v + 3] = new Vector2(uv.xMax, uv.yMin);
            for (int k = 0; k < 4; k++) {
                colors[v + k] = color;
            }
            int[] quadTriangles = { v + 2, v + 1, v, v + 3, v + 2, v };
            quadTriangles.CopyTo(triangles, i * 6);
        }
        target.Clear();
        target.vertices = vertices;
        target.uv = uvs;
        target.colors = colors;
        target.triangles = triangles;
        target.RecalculateBounds();
    }

    static Vector3 Vertex(float x, float y) {
        return new Vector3(x, 0, -y);
    }

    static Rect TopFirst(Rect uv) {
        return new Rect(uv.x, uv.y + uv.height, uv.width, -uv.height);
    }

    Color SpriteColor() {
        Color color = tint;
        color.a *= meshAlpha;
        return color;
    }

    /// <summary>
    /// Text is white with the mesh alpha: the tint colours only the sprite, so a label with a
    /// transparent background still shows its text.
    /// </summary>
    Color TextColor() {
        return new Color(1f, 1f, 1f, meshAlpha);
    }

    /// <summary>
    /// The text renderer uses a copy of the view's material with the font's page as its texture,
    /// made again only when the shader or the page changes.
    /// </summary>
    void UpdateTextMaterial() {
        Renderer textRenderer = textFilter.GetComponent<Renderer>();
        Material source = renderer.sharedMaterial;
        Material current = textRenderer.sharedMaterial;
        if (font == null || source == null) {
            return;
        }
        if (current != null && current.shader == source.shader && current.mainTexture == font.PageTexture) {
            return;
        }
        Material textMaterial = new Material(source);
        textMaterial.mainTexture = font.PageTexture;
        textRenderer.sharedMaterial = textMaterial;
    }

    static void DrawQuads(List<Quad> quads, Texture texture, Color color) {
        if (texture == null || color.a <= 0) {
            return;
        }
        Color previous = GUI.color;
        GUI.color = color;
        foreach (Quad quad in quads) {
            GUI.DrawTextureWithTexCoords(quad.xy, texture, TopFirst(quad.uv));
        }
        GUI.color = previous;
    }

    /// <summary>
    /// For a view without a sprite, drawn as its tint.
    /// </summary>
    static Texture2D WhiteTexture() {
        if (whiteTexture == null) {
            whiteTexture = new Texture2D(1, 1);
            whiteTexture.name = "white";
            whiteTexture.SetPixel(0, 0, Color.white);
            whiteTexture.Apply();
        }
        return whiteTexture;
    }
}
