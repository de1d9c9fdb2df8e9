/*
 * Runs scene tool components without launching the game. Attach builds each component on an
 * inactive object, fills its fields and activates it. Frames steps Engine at 30 frames a second,
 * and the tests then read transforms, files, GUI.LastFrame draws and the Debug messages gathered
 * in log. The constructor resets Engine and redirects Debug.Sink. Dispose resets Engine again,
 * sends messages back to the console, restores a 480x320 screen and deletes the temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Scene tools, attached as a scene would attach them and run frame by frame.</summary>
	public sealed class ToolsTests : IDisposable
	{
		readonly List<string> log = new List<string>();
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets a fresh folder and
		/// screenshot counters never mix.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "tools-test-" + Guid.NewGuid().ToString("N"));

		public ToolsTests()
		{
			Engine.Reset();
			// A null builder clears any builder left by another test; the scene selector test sets
			// its own.
			Engine.SceneBuilder = null;
			UnityEngine.Debug.Sink = log.Add;
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Engine.Reset();
			UnityEngine.Debug.Sink = Console.WriteLine;
			// Tests here change the screen size, so the 480x320 size is put back.
			Screen.width = 480;
			Screen.height = 320;
			Directory.Delete(dir, true);
		}

		/// <summary>An inactive object gets the component and its inspector values, then is activated.</summary>
		static T Attach<T>(string name, Action<T> set = null) where T : Component
		{
			var go = new GameObject(name);
			// set runs while the object is inactive, so the component's fields are already filled
			// when activation wakes it.
			go.SetActive(false);
			T c = go.AddComponent<T>();
			set?.Invoke(c);
			go.SetActive(true);
			return c;
		}

		/// <summary>
		/// Each step is 1/30 s, so 30 frames make one second of game time.
		/// </summary>
		static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Step(1 / 30f); }

		static AnimationClip Clip(Component c, string name, float length)
		{
			// c must already carry an Animation; the clip becomes its default clip.
			var clip = new AnimationClip { name = name, length = length };
			c.GetComponent<Animation>().clip = clip;
			return clip;
		}

		/// <summary>A creature placed on the path, not yet spawned (its object inactive, itself disabled).</summary>
		static Creature Snake()
		{
			var go = new GameObject("Snake");
			go.SetActive(false);
			Creature snake = go.AddComponent<SnakeControl>();
			// The tests treat enabled turning true as the creature being woken by its path.
			snake.enabled = false;
			return snake;
		}

		[Fact]
		public void SceneSelectorLoadsTheSceneOfTheHalfTouched()
		{
			var loads = new List<string>();
			Action build = () =>
			{
				// The input band of a 480x240 target centred on a 480x320 screen.
				var input = Attach<NewGUIInputController>("Input", c => { c.inputWidth = 1 / 480f; c.inputY = 0.125f; c.inputHeight = 0.75f / 240; });
				Attach<SceneSelector>("SceneSelector", s => { s.inputController = input; s.topHalfSceneName = "Top"; s.bottomHalfSceneName = "Bottom"; });
			};
			// Each load is recorded, then the tools are rebuilt as the new scene would hold them,
			// so the next tap meets fresh objects.
			Engine.SceneBuilder = name => { loads.Add(name); build(); };
			build();
			// The touches land at the top, near the bottom edge and at the centre. The centre, y
			// 160, is expected to count as the bottom half.
			foreach (float y in new[] { 300f, 20f, 160f })
			{
				Input.SetPointer(new Vector2(240, y), true);
				Frames(1);
				Input.SetPointer(new Vector2(240, y), false);
				Frames(1);
			}
			Assert.Equal(new[] { "Top", "Bottom", "Bottom" }, loads);
		}

		[Fact]
		public void ScreenshotTakerSavesNumberedFilesOnF12()
		{
			// No extension is given: files get .png, and from the second shot on a counter of 1,
			// then 2.
			Attach<ScreenshotTaker>("ScreenshotTaker", s => s.path = Path.Combine(dir, "SavedScreen"));
			Frames(2);
			for (int i = 0; i < 3; i++) { Input.PressKey(KeyCode.F12); Frames(1); }
			Assert.Equal(new[] { "SavedScreen.png", "SavedScreen1.png", "SavedScreen2.png" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f));
			var shot = new Texture2D(0, 0);
			Assert.True(shot.LoadImage(File.ReadAllBytes(Path.Combine(dir, "SavedScreen1.png"))));
			Assert.Equal((960, 640), (shot.width, shot.height));
		}

		[Fact]
		public void ResolutionVisualizerDrawsTheCanvasRect()
		{
			// At 1136x640 the canvas has side borders, so the single draw must match Rez's
			// bordered rect.
			Screen.width = 1136;
			Screen.height = 640;
			Attach<ResolutionVisualizer>("ResolutionVisualizer", v => v.tex = new Texture2D(4, 4) { name = "design" });
			Frames(2);
			GUIDraw draw = Assert.Single(GUI.LastFrame);
			Assert.Equal("design", draw.texture);
			Assert.Equal(Rez.RectCoveringCanvas(), draw.rect);
		}

		[Fact]
		public void FpsCounterLogsItsRateAboutEachSecond()
		{
			Attach<FPSCounter>("FPSCounter", f => f.debug = true);
			// 70 frames are about 2.3 s and give three logs. The first reports 0; the next two
			// report 30 to within one decimal.
			Frames(70);
			// Invariant culture parses the logged rate the same under any current culture.
			float[] rates = log.Where(l => l.StartsWith("Fps: ")).Select(l => float.Parse(l.Substring(5), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
			Assert.Equal(3, rates.Length);
			Assert.Equal(0, rates[0]);
			Assert.Equal(30, rates[1], 1);
			Assert.Equal(30, rates[2], 1);
		}

		[Fact]
		public void CurveSamplerPlacesOneNodePerSample()
		{
			var root = new GameObject("Nodes");
			var pose = new GameObject("Pose");
			pose.transform.position = new Vector3(1, 2, 3);
			GameObject prefab = Engine.NewPrefab("Node");
			Attach<CurveSampler>("CurveSampler", c =>
			{
				c.gameObject.AddComponent<Animation>();
				Clip(c, "Curve", 2);
				c.sampler = pose;
				c.nodePrefab = prefab;
				c.nodeRoot = root;
				// Three samples of the two-second clip give three nodes named with their index and
				// count. Each node must sit where the pose is.
				c.maxSamples = 3;
			});
			Frames(5);
			Assert.Equal(new[] { "node000Of3", "node001Of3", "node002Of3" }, root.transform.Cast<Transform>().Select(t => t.name));
			Assert.All(root.transform.Cast<Transform>(), t => Assert.True(t.position == pose.transform.position));
			Assert.Single(log, "Sampling complete!");
		}

		[Fact]
		public void SnakeBakerMakesOneSnakeEventPerBakedFrame()
		{
			var src = new GameObject("Baked").transform;
			// Only children named with the prefix snake are baked, so rock is skipped.
			foreach (string name in new[] { "snake1", "rock", "snake250", "snake500" }) new GameObject(name).transform.parent = src;
			src.Find("snake250").position = new Vector3(0, 0, 5);
			GameObject prefab = Engine.NewPrefab("SnakeEvent");
			prefab.AddComponent<SnakeEvent>();
			SnakeBaker baker = Attach<SnakeBaker>("SnakeBaker", b => { b.src = src; b.prefab = prefab; b.prefix = "snake"; b.childprefix = ""; });
			Frames(1);
			Transform[] baked = baker.transform.Cast<Transform>().ToArray();
			Assert.Equal(new[] { "snake1", "snake250", "snake500" }, baked.Select(t => t.name));
			// Location is the frame number scaled between the first and last frames: snake250
			// gives (250 - 1) / (500 - 1) = 249/499.
			Assert.Equal(new[] { 0f, 249f / 499, 1f }, baked.Select(t => t.GetComponent<SnakeEvent>().location));
			Assert.True(baked[1].position == new Vector3(0, 0, 5));
		}

		[Theory]
		[InlineData(LinePathWalker.Mode.Line)]
		[InlineData(LinePathWalker.Mode.Curve)]
		public void LinePathWalkerWalksThePathAtItsSpeedAndWakesTheCreatureAtTheEnd(LinePathWalker.Mode mode)
		{
			// Two legs of length 2 make an L-shaped path that ends at (2, 0, 2).
			Vector3[] corners = { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 0, 2) };
			PathControl[] nodes = corners.Select((p, i) => Attach<PathControl>("Node" + i, n => n.transform.position = p)).ToArray();
			nodes[0].next = nodes[1];
			nodes[1].next = nodes[2];
			Creature snake = Snake();
			LineSnakePath path = Attach<LineSnakePath>("Path", p => { p.firstNode = nodes[0]; p.snake = snake; p.speed = 2; });
			LinePathWalker walker = Attach<LinePathWalker>("Walker", w => { w.walkMode = mode; w.paths = new[] { path }; });
			Frames(1);
			// Ten line nodes per segment plus the end node: 2 * 10 + 1 = 21.
			Assert.Equal(2 * 10 + 1, path.GetLineNodes().Length);
			float seconds = path.GetTotalLength() / path.speed;
			// Two frames short of the walking time, the walker is past x 1.5 and the creature
			// still sleeps. Two frames later the walker is at the last corner and the creature is
			// awake.
			Frames((int)(seconds * 30) - 2);
			Assert.False(snake.enabled);
			Assert.True(walker.transform.position.x > 1.5f);
			Frames(2);
			Assert.True(snake.enabled);
			Assert.True(walker.waiting);
			Assert.True(walker.transform.position == corners[2]);
			Assert.False(walker.HasMorePaths());
		}

		[Fact]
		public void LinePathWalkerTurnsTheShortWayAcrossNorth()
		{
			// The yaws 350, 10 and 30 cross north. Turning the short way keeps forward within 20
			// degrees of yaw 10 on every frame; the long way round from 350 would not.
			float[] yaws = { 350, 10, 30 };
			PathControl[] nodes = yaws.Select((y, i) => Attach<PathControl>("Node" + i, n =>
			{
				n.transform.position = new Vector3(2 * i, 0, 0);
				n.transform.rotation = Quaternion.Euler(0, y, 0);
			})).ToArray();
			nodes[0].next = nodes[1];
			nodes[1].next = nodes[2];
			LineSnakePath path = Attach<LineSnakePath>("Path", p => { p.firstNode = nodes[0]; p.snake = Snake(); p.speed = 2; });
			LinePathWalker walker = Attach<LinePathWalker>("Walker", w => w.paths = new[] { path });
			// 90 frames, three seconds, bound the walk if the walker never starts waiting.
			for (int i = 0; i < 90 && !walker.waiting; i++)
			{
				Frames(1);
				Assert.InRange(Vector3.Angle(walker.transform.forward, Quaternion.Euler(0, 10, 0) * Vector3.forward), 0, 20.1f);
			}
			Assert.True(walker.waiting);
		}

		[Fact]
		public void AnimationWalkerRidesThePathClipAndWakesTheCreatureWhenItEnds()
		{
			Creature snake = Snake();
			AniSnakePath path = Attach<AniSnakePath>("Path", p => { Clip(p, "Walk", 4); p.snake = snake; p.speed = 0.5f; });
			AnimationWalker walker = Attach<AnimationWalker>("Walker", w => w.paths = new[] { path });
			// The creature wakes between frames 57 and 63, that is between 1.9 and 2.1 s. Until
			// then the walker rides as a child of the path.
			Frames(57);
			Assert.Same(path.transform, walker.transform.parent);
			Assert.False(snake.enabled);
			Frames(6);
			Assert.True(snake.enabled);
		}

		[Fact]
		public void SpiderControlOldWandersSmoothlyAcrossItsRandomPaths()
		{
			SpiderControlOld spider = Attach<SpiderControlOld>("Spider");
			var seen = new List<Vector3>();
			// Over 750 frames, 25 s, every position stays on y 0 within 1.5 of the origin and each
			// step is under 0.05. More than 700 distinct positions show the spider keeps moving.
			for (int i = 0; i < 750; i++) { Frames(1); seen.Add(spider.transform.position); }
			Assert.All(seen, p => Assert.True(p.y == 0 && Mathf.Abs(p.x) < 1.5f && Mathf.Abs(p.z) < 1.5f));
			Assert.All(seen.Skip(1).Zip(seen, (a, b) => (a - b).magnitude), step => Assert.True(step < 0.05f));
			Assert.True(seen.Distinct().Count() > 700);
		}

		[Fact]
		public void SpiderControlOldWithSmoothingReachesItsTarget()
		{
			SpiderControlOld spider = Attach<SpiderControlOld>("Spider", s => { s.smooth = true; s.speed = 0.5f; });
			Frames(1);
			// The private path field is read by reflection once the first frame has set it. After
			// 58 more frames the spider must be within 0.01 of its c2 point.
			var path = (SpiderControlOld.BezierCurve)typeof(SpiderControlOld).GetField("path", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(spider);
			Frames(58);
			Assert.True((spider.transform.position - path.c2.pos).magnitude < 0.01f, spider.transform.position + " -> " + path.c2.pos);
		}

		[Fact]
		public void SpiderAnimTestLoopsItsClip()
		{
			SpiderAnimTest test = Attach<SpiderAnimTest>("Spider", s =>
			{
				// With automatic play off, only SpiderAnimTest can start the clip.
				s.gameObject.AddComponent<Animation>().playAutomatically = false;
				Clip(s, "Take 001", 1);
			});
			Frames(90);
			Assert.True(test.animation.IsPlaying("Take 001"));
			// 90 frames are 3 s of a one-second clip. A time of 3 shows the state's time keeps
			// counting through the loops.
			Assert.Equal(3, test.animation["Take 001"].time, 2);
		}

		[Fact]
		public void DynamicPoseSetsUpTheAttackStatesItFinds()
		{
			DynamicPose pose = Attach<DynamicPose>("Snake", d => d.gameObject.AddComponent<Animation>());
			foreach (string name in new[] { "Attack10frames", "Attack15frames" }) pose.animation.AddClip(new AnimationClip { name = name }, name);
			pose.animation.Play("Attack15frames");
			// Only two of the attack clips exist. Initialize puts each state, even the playing
			// one, on AttackLayer, clamped, disabled and rewound, and logs the missing
			// Attack30frames.
			pose.Initialize();
			Assert.All(pose.animation.Cast<AnimationState>(), s => Assert.Equal((SnakeAnimations.AttackLayer, WrapMode.ClampForever, false, 0f), (s.layer, s.wrapMode, s.enabled, s.time)));
			Assert.Contains("Error: Could not init attack: Attack30frames", log);
		}

		[Fact]
		public void AchievementDisplayShowsQueuedBannersInTurn()
		{
			using (var h = new Harness())
			{
				h.Launch().Run("wait 1");
				var display = UnityEngine.Object.FindObjectOfType<AchievementDisplay>();
				display.QueueItem("First", "One", new Texture2D(48, 48) { name = "badgeA" }, 0);
				display.QueueItem("Second", "Two", new Texture2D(48, 48) { name = "badgeB" }, 10);
				string[] Badges() { return GUI.LastFrame.Select(d => d.texture).Where(t => t != null && t.StartsWith("badge")).ToArray(); }
				// The banners are drawn one at a time: A within the first 2 s, B by 7 s, and none
				// by 12 s.
				h.Run("wait 2");
				Assert.Equal(new[] { "badgeA" }, Badges());
				h.Run("wait 5");
				Assert.Equal(new[] { "badgeB" }, Badges());
				h.Run("wait 5");
				Assert.Empty(Badges());
			}
		}

		[Theory]
		[InlineData(480, 320, 0, 1)]
		[InlineData(960, 640, 0, 2)]
		[InlineData(1136, 640, 88, 2)]
		public void RezMapsTheDesignCanvasOntoTheScreen(int width, int height, float border, float scale)
		{
			Screen.width = width;
			Screen.height = height;
			Assert.Equal(new Rect(border, 0, 480 * scale, 320 * scale), Rez.RectCoveringCanvas());
			Assert.Equal(scale, Rez.BorderedScale());
			// The canvas centre maps to the border plus 240 scaled: 88 + 480 = 568 at 1136x640.
			Assert.Equal(new Vector2(border + 240 * scale, 160 * scale), Rez.Vector2From480x320(240, 160, true));
			// Unbordered, each axis scales on its own; a right-aligned rect extends right from its position.
			Assert.Equal(new Vector2(width, height), Rez.Vector2From480x320(480, 320, true, true, false));
			// A rect at the canvas centre lands at the screen centre with its size scaled, 96x64
			// at scale 2.
			Assert.Equal(new Rect(width / 2f, height / 2f, 48 * scale, 32 * scale), Rez.RectFrom480x320(240, 160, 48, 32, false, false));
		}
	}
}
