/*
 * Exercises the sprite atlas, bitmap font layout and the UI layer's label and image meshes through
 * a freshly launched host per test; each Harness is disposed at the end, which resets the engine
 * and deletes its temp folder. Components are built with Add so their fields are set before they
 * start. Results are read from the draws recorded in GUI.LastFrame and from the vertices and UVs
 * of the generated meshes.
 */
using System.Collections.Generic;
using System.Linq;
using UIData;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class FontTests
	{
		static T Add<T>(string name, System.Action<T> set) where T : Component
		{
			var go = new GameObject(name);
			go.SetActive(false);
			T c = go.AddComponent<T>();
			set(c);
			go.SetActive(true);
			return c;
		}

		[Fact]
		public void AtlasLoaderAnswersFramesFromTheTexturePackerFileAndTheWholeTextureForAnUnknownName()
		{
			using (var h = new Harness())
			{
				h.Launch();
				AtlasLoader atlas = Add<AtlasLoader>("Atlas", a => { a.atlasName = "ui_atlas"; a.material = new Material(); });
				Assert.Equal(256, atlas.material.mainTexture.width);
				AtlasLoader.UITextureInfo icon = atlas.TextureInfoForFilename("icon.png");
				// The frame is 64 x 64 at (64, 64) of a 256 x 256 texture: x = 64 / 256 = 0.25,
				// width 0.25, and y = 1 - (64 + 64) / 256 = 0.5 because UV y counts from the
				// bottom.
				Assert.Equal(new Rect(0.25f, 0.5f, 0.25f, 0.25f), atlas.GenerateUVRectForTextureInfo(icon));
				Assert.True(atlas.TextureInfoForFilename("panel.png").trimmed);
				// Mesh UVs run top-left, bottom-left, bottom-right, top-right over that same rect,
				// so the top edge is 0.5 + 0.25 = 0.75.
				Assert.Equal(new[] { new Vector2(0.25f, 0.75f), new Vector2(0.25f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.75f) },
					atlas.GenerateNormalizedMeshForFilename("icon.png").uv);
				// An unknown name falls back to the whole texture instead of throwing; the failed
				// lookup only appears as a logged error, checked next.
				Assert.Equal(new[] { new Vector2(0, 1), new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1) },
					atlas.GenerateNormalizedMeshForFilename("missing.png").uv);
				Assert.Contains(h.Lines, l => l.StartsWith("Error: System.Collections.Generic.KeyNotFoundException"));
			}
		}

		[Fact]
		public void FontTestRendersItsStringAndTheNextRenderStartsWhereTheTextEnds()
		{
			using (var h = new Harness())
			{
				h.Launch();
				BitmapFont font = Add<BitmapFont>("Font", PlaceholderFont);
				Add<FontTest>("FontTest", t => { t.font1 = t.font2 = t.font3 = font; t.str = "ab"; });
				h.Run("wait 0.1");
				Rect[] glyphs = GUI.LastFrame.Where(d => d.texture == "page").Select(d => d.rect).ToArray();
				// Twelve glyphs are expected on the placeholder page; the last two, at indices 10
				// and 11, are the size-256 pair checked below.
				Assert.Equal(5 * 2 + 2, glyphs.Length);
				// "ab" at size 32: a at 50, then b after a's advance of 20 less the kerning of 4.
				Assert.Equal(new Rect(50, 20, 16, 32), glyphs[0]);
				Assert.Equal(new Rect(66, 20, 16, 32), glyphs[1]);
				// "a" at 256 (eight times the font's size) ends at 50 + 8 * 20, where the next "a" starts.
				Assert.Equal(new Rect(50, 650, 128, 256), glyphs[10]);
				// The glyph box scales with the size as well: 16 x 32 times 8 is 128 x 256.
				Assert.Equal(new Rect(210, 650, 128, 256), glyphs[11]);
			}
		}

		[Fact]
		public void LabelTextAndImageViewImageSetThroughTheUILayerReachTheRectMesh()
		{
			using (var h = new Harness())
			{
				h.Launch();
				Application.LoadLevel("Achievements");
				h.Run("wait 0.1");
				var label = ui.Label.alloc(new Dictionary<string, UIProperty> { { "text", new UIText { value = "ab" } } }).initWithFrame(ui.Frame.make(10, 20, 100, 40));
				var image = (ui.ImageView)ui.ImageView.alloc().initWithFrame(ui.Frame.make(0, 100, 64, 64));
				image.setBackgroundImage("caught10.png");
				var icon = (ui.ImageView)ui.ImageView.alloc().initWithFrame(ui.Frame.make(0, 200, 64, 64));
				// The icon is never added to the window; loading a resource sprite fills its mesh
				// UVs without it being drawn.
				Mesh(icon).LoadResourceSprite("UI/icon");
				ui.Window window = ui.Window.GetRoot();
				window.addSubview(label);
				window.addSubview(image);
				h.Run("wait 0.1");

				// Two glyphs of the host's placeholder font (advance 8, 2 below the line's top) from the label's corner.
				Vector3[] glyphs = Mesh(label).textMesh.vertices;
				// Each glyph has four vertices, so glyphs[4] starts the second glyph at 10 + 8 =
				// 18; z is -(20 + 2) = -22, the label's top plus the glyph's offset, negated.
				Assert.Equal(new[] { new Vector3(10, 0, -22), new Vector3(18, 0, -22) }, new[] { glyphs[0], glyphs[4] });
				Assert.Equal(8, glyphs.Length);
				// In GUI pixels the second glyph's draw sits at the label's top plus 2, that is
				// 22.
				Assert.Contains(GUI.LastFrame, d => d.texture == "FontPage" && d.rect.Equals(new Rect(18, 22, 7, 12)));
				// A standalone image gets the full unit-square UVs and is drawn under its own
				// texture name at the view's frame.
				Assert.Equal(new[] { new Vector2(0, 1), new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1) }, Mesh(image).mesh.uv);
				Assert.Contains(GUI.LastFrame, d => d.texture == "caught10" && d.rect.Equals(new Rect(0, 100, 64, 64)));
				// The atlas frame "icon.png": 64 x 64 at (64, 64) of 256 x 256.
				Assert.Equal(new[] { new Vector2(0.25f, 0.75f), new Vector2(0.25f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.75f) }, Mesh(icon).mesh.uv);
			}
		}

		/// <summary>
		/// Goes from a ui view to the NewGUIRectMesh on its implementation's object; the cast
		/// throws if the impl is not a ViewImpl.
		/// </summary>
		static NewGUIRectMesh Mesh(ui.View view) { return ((ViewImpl)view.getImpl()).GetComponent<NewGUIRectMesh>(); }

		/// <summary>A blank page of 32 pixel glyphs for "a" and "b", with kerning between them.</summary>
		static void PlaceholderFont(BitmapFont f)
		{
			// Size 32 is the reference size, so a render at 256 scales every advance and box by 8.
			f.Size = f.LineHeight = 32;
			f.PageTexture = new Texture2D(64, 64) { name = "page" };
			// "a" sits at x 0 and "b" at x 16 on the page; both advance 20, leaving 4 pixels
			// between glyph boxes.
			f.Chars = "ab".Select((c, i) => new BitmapChar { Id = c, Position = new Vector2(16 * i, 0), Size = new Vector2(16, 32), XAdvance = 20 }).ToArray();
			// The only kerning pair is a followed by b; "ba" or "aa" get none.
			f.Kernings = new[] { new BitmapCharKerning { FirstChar = 'a', SecondChar = 'b', Amount = -4 } };
		}
	}
}
