// The engine's part that Unity's scene files play: each scene the code loads by name is built here from the
// objects and inspector values its scripts read, with blank placeholder art where art is missing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		/// <summary>
		/// Index i is continent i: RegisterContinents builds continent i under this name, and
		/// LoadingScene(i + 1) loads it.
		/// </summary>
		public static readonly string[] Continents = { "NorthAmerica", "SouthAmerica", "Africa", "Asia", "Australia" };
		/// <summary>
		/// Launch loads Names[0], so Splash must stay first.
		/// </summary>
		public static readonly string[] Names = new[] { "Splash", "MainMenu", "LevelSelect", "Story", "Intro", "Stats", "ScrollingCredits",
			"Achievements", "BlackScene" }.Concat(Enumerable.Range(1, 5).Select(i => "LoadingScene" + i)).Concat(Continents).ToArray();

		/// <summary>
		/// Scene name to builder, filled by the static constructor and the Register methods.
		/// </summary>
		static readonly Dictionary<string, Action<Options>> builders = new Dictionary<string, Action<Options>>();
		/// <summary>
		/// Top-level objects that Make leaves inactive during a build; Build wakes them together
		/// once the whole scene exists, so each Awake finds its references set.
		/// </summary>
		static readonly List<GameObject> pending = new List<GameObject>();

		static Scenes()
		{
			builders["Splash"] = BuildSplash;
			builders["MainMenu"] = o => BuildMainMenu();
			builders["LevelSelect"] = o => BuildLevelSelect();
			builders["Story"] = o => Make<StoryScreen>("Story", s => s.pictures = Art.Textures("story", 4));
			builders["Intro"] = o => Make<IntroductionScreen>("Intro", s => s.pictures = Art.Textures("intro", 3));
			builders["Stats"] = o => { MenuLoop(); Make<StatsMenu>("Stats", s => s.portraits = Art.Textures("portrait", 15)); };
			builders["ScrollingCredits"] = o => Make<ScrollingCreditsScreen>("ScrollingCredits");
			builders["BlackScene"] = o => Make<BlackScene>("BlackScene");
			for (int i = 0; i < Continents.Length; i++)
			{
				string scene = Continents[i];
				// A per-iteration copy, because every lambda would otherwise share the loop's i.
				builders["LoadingScene" + (i + 1)] = o => Make<LoadingScene>("LoadingScene", s => s.sceneToLoad = scene);
			}
			// Runs after the table above, adding the continents and Achievements from the other
			// parts of this class.
			RegisterContinents();
			RegisterUI();
		}

		static partial void RegisterContinents();
		static partial void RegisterUI();

		public static void Build(string name, Options options)
		{
			// An unknown name builds nothing but still logs and empties pending.
			if (builders.TryGetValue(name, out Action<Options> build)) build(options);
			else UnityEngine.Debug.LogError("The host has no scene named " + name);
			// This walks a copy, so activation that adds to pending doesn't break the loop; if
			// (go) skips objects destroyed during an earlier activation.
			foreach (GameObject go in pending.ToList()) if (go) go.SetActive(true);
			pending.Clear();
		}

		/// <summary>An object with component T, its inspector values set before Awake, as a scene file gives them.</summary>
		public static T Make<T>(string name, Action<T> set = null, Transform parent = null) where T : Component
		{
			var go = new GameObject(name);
			// Inactive, so Awake waits until Fill and set have given the inspector values.
			go.SetActive(false);
			if (parent != null) go.transform.parent = parent;
			T c = go.AddComponent<T>();
			Art.Fill(c);
			set?.Invoke(c);
			// A root object waits in pending; a child is activated now and stays asleep until its
			// parent wakes.
			if (parent == null) pending.Add(go);
			else go.SetActive(true);
			return c;
		}

		/// <summary>A component added beside others on an object being built.</summary>
		public static T With<T>(Component beside, Action<T> set = null) where T : Component
		{
			// The object is left as it is: under construction it is inactive, so this component's
			// Awake waits with the others.
			T c = beside.gameObject.AddComponent<T>();
			Art.Fill(c);
			set?.Invoke(c);
			return c;
		}

		static void BuildSplash(Options options)
		{
			Make<StartScene>("StartScene");
			TextRenderer text = Make<TextRenderer>("TextRenderer", t =>
			{
				t.fontMapFilesSmallLow = t.fontMapFilesSmallHigh = "Fonts/FontMap";
				t.fontMapFilesMediumLow = t.fontMapFilesMediumHigh = "Fonts/FontMap";
				t.fontMapFilesLargeLow = t.fontMapFilesLargeHigh = "Fonts/FontMap";
			});
			Make<Game>("Game", g =>
			{
				g.text = text;
				text.transform.parent = g.transform;
				g.achievmentDisplay = With<AchievementDisplay>(g, d => d.text = text);
				g.purchasesPrefab = Engine.NewPrefab("InAppPurchases").AddComponent<InAppPurchases>();
				g.monii = With<MoniiFacade>(g);
				if (options.Server != null) g.pricesServerAddress = options.Server.TrimEnd('/') + "/";
			});
			Make<ServerLog>("ServerLog", s => { if (options.Server != null) s.serverAddress = options.Server.TrimEnd('/') + "/metrics2"; });
			MenuLoop();
			Make<DeviceFeatures>("DeviceFeatures");
		}

		/// <summary>The menu music; each menu scene that plays it holds one, and a copy over a running loop destroys itself.</summary>
		static void MenuLoop()
		{
			// Each menu scene calls this for its own copy.
			Make<MenuBackLoop>("MenuBackLoop", m => m.loopSound.loop = true);
		}

		static ShopOverlay Shop()
		{
			return Make<ShopOverlay>("ShopOverlay", s => { s.enabled = false; s.itemBackTextures = Art.Textures("itemBack", 5); });
		}

		static void BuildMainMenu()
		{
			MenuLoop();
			ShopOverlay shop = Shop();
			Make<MainMenu>("MainMenu", m => m.shop = shop);
		}

		static void BuildLevelSelect()
		{
			MenuLoop();
			ShopOverlay shop = Shop();
			SpiderInfoOverlay info = Make<SpiderInfoOverlay>("SpiderInfoOverlay", s => { s.enabled = false; s.shop = shop; });
			RatingOverlay ratings = Make<RatingOverlay>("RatingOverlay", r =>
			{
				r.info = info;
				r.badgesRevealedTexes = Art.Textures("badgeRevealed", 5);
				r.starsTexes = Art.Textures("stars", 6);
			});
			LevelPreview preview = Make<LevelPreview>("LevelPreview", p => { p.enabled = false; p.shop = shop; p.previewTexes = Art.Textures("preview", 6); });
			LevelSelector levels = Make<LevelSelector>("LevelSelector", l =>
			{
				l.shop = shop;
				l.info = info;
				l.preview = preview;
				l.ratings = ratings;
				l.starsTextures = Art.Textures("stars", RatingOverlay.starsPerRow);
				l.worldTourBadges = Art.Textures("worldTourBadge", 5);
				// Fills the array's existing slots and does not resize it.
				for (int i = 0; i < l.difficultyFontColors.Length; i++) l.difficultyFontColors[i] = Color.white;
			});
			// Set after the selector exists, since the two refer to each other; both are still
			// pending, so their Awake sees both links.
			preview.levels = levels;
		}
	}

	/// <summary>Blank placeholder art: textures named after the field that holds them, silent sounds.</summary>
	public static class Art
	{
		public static Texture2D Texture(string name, int width = 64, int height = 64) { return new Texture2D(width, height) { name = name }; }
		public static Texture2D[] Textures(string name, int count) { return Enumerable.Range(0, count).Select(i => Texture(name + i)).ToArray(); }

		/// <summary>Fills each empty texture and sound field of a component with a placeholder.</summary>
		public static void Fill(Component c)
		{
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				// Any field already holding a live object is kept; Make and Add call set after
				// Fill, so values given there replace the placeholders.
				if (f.GetValue(c) is UnityEngine.Object o && o) continue;
				if (f.FieldType == typeof(Texture) || f.FieldType == typeof(Texture2D)) f.SetValue(c, Texture(f.Name));
				else if (f.FieldType == typeof(Texture2D[]) && (f.GetValue(c) as Array)?.Length > 0 != true) f.SetValue(c, Textures(f.Name, 6));
				else if (f.FieldType == typeof(AudioSource)) f.SetValue(c, Sound(c.transform, f.Name));
			}
		}

		/// <summary>
		/// The clip is a second long unless a length is given, as PreCount uses 0.1.
		/// </summary>
		public static AudioSource Sound(Transform parent, string name, float length = 1)
		{
			var go = new GameObject(name);
			go.transform.parent = parent;
			AudioSource s = go.AddComponent<AudioSource>();
			s.clip = new AudioClip { name = name, length = length };
			return s;
		}
	}
}
