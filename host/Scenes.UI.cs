// The Achievements scene: the UIKit-like layer's engine side (UnityImpl with its three view prefabs,
// input, atlas, fonts and resource index) under a camera that NewGUICameraSetup fits to the 480x320
// layout, and the start component that shows the achievements list and returns to Stats on Close.
using System.Linq;
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		static partial void RegisterUI()
		{
			builders["Achievements"] = o => BuildAchievements();
		}

		static void BuildAchievements()
		{
			NewGUIInputController input = Make<NewGUIInputController>("NewGUIInputController");
			Camera camera = Make<Camera>("UICamera", c => c.orthographic = true);
			With<NewGUICameraSetup>(camera, s =>
			{
				s.targetCamera = camera;
				s.targetWidth = 480;
				s.targetHeight = 320;
				s.inputs = new[] { input };
			});
			UnityImpl unityImpl = Make<UnityImpl>("UnityImpl", u =>
			{
				u.atlas = With<AtlasLoader>(u, a => { a.atlasName = "ui_atlas"; a.material = new Material(); });
				u.languageFonts = new[] { PlaceholderFont() };
				u.viewDefaultPrefab = ViewPrefab<ViewImpl>("View");
				u.viewTextfieldPrefab = ViewPrefab<ViewImpl>("TextField");
				u.viewTableViewPrefab = ViewPrefab<TableViewImpl>("TableView");
				u.input = input;
				u.rootTransform = u.transform;
				u.resourceFilePaths = (TextAsset)Resources.Load("UI/resourceFilePaths", typeof(TextAsset));
			});
			Make<KillerSnakeAchievementSystem>("AchievementSystem", a => { a.unityImpl = unityImpl; a.nextSceneName = "Stats"; });
		}

		/// <summary>A view prefab as UnityImpl instantiates it: the view, its GUI component, rect mesh and text.</summary>
		static T ViewPrefab<T>(string name) where T : ViewImpl
		{
			GameObject go = Engine.NewPrefab(name);
			T view = go.AddComponent<T>();
			view.newGuiComponent = go.AddComponent<NewGUIComponent>();
			go.AddComponent<NewGUIRectMesh>();
			go.AddComponent<NewGUIText>();
			return view;
		}

		/// <summary>A blank 14 pixel font: a glyph cell of its blank page for each printable ASCII character.</summary>
		static BitmapFont PlaceholderFont()
		{
			BitmapFont font = Engine.NewPrefab("Font").AddComponent<BitmapFont>();
			font.Size = 14;
			font.LineHeight = 16;
			font.PageTexture = Art.Texture("FontPage", 128, 96);
			font.Chars = Enumerable.Range(32, 95).Select(c => new BitmapChar
			{
				Id = c,
				Position = new Vector2((c - 32) % 16 * 8, (c - 32) / 16 * 16),
				Size = c == ' ' ? Vector2.zero : new Vector2(7, 12),
				Offset = new Vector2(0, 2),
				XAdvance = 8,
			}).ToArray();
			return font;
		}
	}
}
