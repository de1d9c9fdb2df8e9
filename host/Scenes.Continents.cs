// The five continent scenes that LoadingScene1..5 load, built from the objects and inspector values their
// scripts read: the walking camera and its path, the player with its overlays and loading screen, the encounter
// events along the path and the prefabs of each continent's creatures (two snakes and a spider, by the type ids
// Game names). Art is blank; clip and sound lengths are plausible placeholders.
using System;
using System.Linq;
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		/// <summary>Where the events lie on the walk (its normalized time); the spider events hang in their webs.</summary>
		static readonly float[] snakeEventLocations = { 0.1f, 0.25f, 0.4f, 0.55f, 0.7f, 0.85f };
		static readonly float[] spiderEventLocations = { 0.33f, 0.78f };

		static partial void RegisterContinents()
		{
			for (int i = 0; i < Continents.Length; i++)
			{
				int continent = i;
				builders[Continents[i]] = o => BuildContinent(continent);
			}
		}

		/// <summary>Continent 0..4: snakes of types 2c and 2c + 1, the spider of type 10 + c.</summary>
		static void BuildContinent(int continent)
		{
			SnakeMedia snakeMedia = SnakeMediaPrefab();
			Creature[] snakes = { SnakePrefab(2 * continent, snakeMedia), SnakePrefab(2 * continent + 1, snakeMedia) };
			Creature[] spiders = { SpiderPrefab(10 + continent) };
			// The inspector's risk point bonus is the continent's base snake score (Game.ContinentBaseSnakeScore).
			foreach (Creature c in snakes.Concat(spiders)) c.riskPointBonus = 100 << continent;

			// The stand-in samples no poses, so the walk does not move the camera: every event sits where it looks.
			EncounterControl control = Make<EncounterControl>("EncounterControl", c => { c.filterMinDistance = 0.1f; c.events = new SnakeEvent[0]; });
			SnakeEvent[] events = snakeEventLocations.Select(l => Event(control.transform, l, snakes, false))
				.Concat(spiderEventLocations.Select(l => Event(control.transform, l, spiders, true))).ToArray();

			var path = new GameObject("Path");
			for (int i = 0; i < 8; i++)
				Node("Knot" + i, path.transform, new Vector3(5 * Mathf.Sin(i * Mathf.PI / 4), 0, 5 * Mathf.Cos(i * Mathf.PI / 4)));

			Camera cam = Make<Camera>("Main Camera", c => { c.tag = "MainCamera"; c.fieldOfView = 28.5f; });
			Animation walk = With<Animation>(cam, a => { a.playAutomatically = false; a.clip = new AnimationClip { name = "Walk", length = 60 }; });
			CameraControl walker = With<CameraControl>(cam, w =>
			{
				w.speedCtrl = CameraControl.SpeedControl.Hold;
				w.walkAnim = walk;
				w.curveSamplesRoot = path.transform;
				w.encounter = events[0];
				w.concurrentEncounters = 2;
				w.snakeChance = 0.75f;
				w.crosshairTintDanger = new Color(1, 0.2f, 0, 1);
				w.walkSound = Sounds(w.transform, "Footstep", 4, false);
			});

			PlayerControl player = Make<PlayerControl>("PlayerControl", p =>
			{
				p.feet = walker;
				p.defaultSnakeMedia = snakeMedia;
				p.ambientMusic.loop = p.ambientMusic.playOnAwake = true;
				p.ambientLoop.loop = p.ambientLoop.playOnAwake = true;
				p.ambientEffect = Sounds(p.transform, "AmbientEffect", 3, true);
				p.ambientEffect.minDelay = 4;
				p.ambientEffect.maxDelay = 12;
			});
			ShopOverlay shop = Shop();
			ProlongedLoadingScreen loading = Make<ProlongedLoadingScreen>("ProlongedLoadingScreen");
			OverlayScreen overlays = Make<OverlayScreen>("OverlayScreen", o =>
			{
				o.loadingScreen = loading;
				o.camControl = walker;
				o.player = player;
				o.shop = shop;
				o.cameras = new[] { cam };
				o.audioOutcomeWon = Sounds(o.transform, "OutcomeWon", 2, false);
				o.audioPreCounts = Enumerable.Range(0, 4).Select(i => Art.Sound(o.transform, "PreCount" + i, 0.1f)).ToArray();
				o.achievementsBackgroundColor = new Color(0, 0, 0, 0.75f);
				o.dangerOverlayTint = new Color(0.6f, 0, 0, 1);
			});
			walker.player = player;
			walker.overlays = overlays;
			player.overlays = overlays;
		}

		static SnakeEvent Event(Transform parent, float location, Creature[] prefabs, bool spider)
		{
			return Add<SnakeEvent>(Node((spider ? "Spider" : "Snake") + "Event " + location, parent, new Vector3(0, -0.25f, spider ? 3 : 2)), e =>
			{
				e.location = location;
				e.prefabs = prefabs;
				e.snakeLinks = new SnakeEvent[0];
				e.spiderLinks = new SnakeEvent[0];
				e.isSpiderEvent = e.hangPos = spider;
			});
		}

		static SnakeControl SnakePrefab(int type, SnakeMedia media)
		{
			GameObject root = Engine.NewPrefab(Game.GetSnakeTypeName(type));
			GameObject body = Node("Body", root.transform, Vector3.zero);
			body.AddComponent<MeshRenderer>();
			Animation ani = Clips(body, ("Sleep", 2), ("WakeupGroundA", 1.5f), ("WakeupGroundB", 2), ("Idle", 3), ("StandardPose", 1),
				("Tounge", 0.5f), ("Open", 0.25f), ("Attack10frames", 10 / 30f), ("Attack15frames", 0.5f), ("Attack30frames", 1));
			body.AddComponent<DynamicPose>();
			Transform head = Node("Head", body.transform, new Vector3(0, 0.05f, 0.03f)).transform;
			return Add<SnakeControl>(root, s =>
			{
				s.snakeAni = ani;
				s.head = head;
				s.typeid = type;
				s.media = media;
				s.approximationLoop.loop = true;
			});
		}

		static SpiderControl SpiderPrefab(int type)
		{
			GameObject root = Engine.NewPrefab(Game.GetSnakeTypeName(type));
			Renderer tree = Node("Tree", root.transform, new Vector3(0, 0, 0.3f)).AddComponent<MeshRenderer>();
			// The web lies in the plane facing the camera: its up axis points back at it.
			GameObject web = Node("Web", root.transform, Vector3.zero);
			web.transform.localRotation = Quaternion.Euler(-90, 0, 0);
			Renderer webRenderer = web.AddComponent<MeshRenderer>();
			GameObject spider = Node("Spider", root.transform, Vector3.zero);
			Node("Body", spider.transform, Vector3.zero).AddComponent<MeshRenderer>();
			Transform head = Node("Head", spider.transform, new Vector3(0, 0, 0.04f)).transform;
			Animation ani = Clips(spider, ("SpiderWalkCycle_BW", 1), ("Attack6", 0.8f));
			SpiderMovement movement = Add<SpiderMovement>(spider, m => { m.spiderAnimation = ani; m.planeReference = web.transform; m.webRoot = webRenderer; });
			SpiderMedia media = Add<SpiderMedia>(Engine.NewPrefab("SpiderMedia"), m =>
			{
				m.opaqueSpiderShader = m.opaqueTreeShader = m.opaqueWebShader = Shaded("Diffuse");
				m.transparentSpiderShader = m.transparentTreeShader = m.transparentWebShader = Shaded("Transparent/Diffuse");
				m.fightLoop.loop = true;
				m.wakeupSound = Sounds(m.transform, "SpiderWakeup", 2, false);
			});
			return Add<SpiderControl>(root, s =>
			{
				s.snakeAni = ani;
				s.head = head;
				s.typeid = type;
				s.mediaPrefab = media;
				s.movement = movement;
				s.treeRenders = new[] { tree };
				s.webRenders = new[] { webRenderer };
				s.approximationLoop.loop = true;
			});
		}

		static SnakeMedia SnakeMediaPrefab()
		{
			return Add<SnakeMedia>(Engine.NewPrefab("SnakeMedia"), m =>
			{
				m.opaqueShader = Shaded("Diffuse");
				m.transparentShader = Shaded("Transparent/Diffuse");
				m.fightLoop.loop = true;
				m.wakeupSound = Sounds(m.transform, "SnakeWakeup", 2, false);
			});
		}

		/// <summary>An object under parent (which is inactive or a prefab, so its scripts wake with it).</summary>
		static GameObject Node(string name, Transform parent, Vector3 localPosition)
		{
			var go = new GameObject(name);
			go.transform.parent = parent;
			go.transform.localPosition = localPosition;
			return go;
		}

		static T Add<T>(GameObject go, Action<T> set) where T : Component
		{
			T c = go.AddComponent<T>();
			Art.Fill(c);
			set(c);
			return c;
		}

		static Animation Clips(GameObject go, params (string name, float length)[] clips)
		{
			Animation a = go.AddComponent<Animation>();
			a.playAutomatically = false;
			foreach (var (name, length) in clips) a.AddClip(new AnimationClip { name = name, length = length }, name);
			return a;
		}

		/// <summary>A SoundSource over count placeholder sounds; cycling ones play by themselves now and then.</summary>
		static SoundSource Sounds(Transform parent, string name, int count, bool cycle)
		{
			SoundSource s = Node(name, parent, Vector3.zero).AddComponent<SoundSource>();
			s.cycleAutomaticly = cycle;
			s.sources = Enumerable.Range(0, count).Select(i => Art.Sound(s.transform, name + i)).ToArray();
			return s;
		}

		static Material Shaded(string shader) { return new Material { shader = Shader.Find(shader), name = shader }; }
	}
}
