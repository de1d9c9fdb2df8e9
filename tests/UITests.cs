/*
 * Exercises the ui view layer through its Unity implementation. Most tests load the Achievements
 * scene with AtAchievements, build views, controllers or XIB files, step the Harness, then look
 * behind each facade. Impl casts to ViewImpl, Text reads a mesh's private text by reflection, Tint
 * takes a mesh colour, and GUI.LastFrame lists what was drawn. The first test reaches Achievements
 * through the menus; the second loads it at 960x640. Taps and drags count screen pixels from the
 * bottom-left, while view frames and bounds count from the top.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using CommonCode;
using ui;
using UIData;
using UnityEngine;
using Xunit;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

namespace Tests
{
	public class UITests
	{
		/// <summary>Launches and loads the Achievements scene directly: its UnityImpl serves the UI layer.</summary>
		static Harness AtAchievements()
		{
			var h = new Harness();
			// The caller disposes the returned Harness. The short wait lets the loaded scene start
			// before any views are made.
			h.Launch();
			UnityEngine.Application.LoadLevel("Achievements");
			return h.Run("wait 0.1");
		}

		static ViewImpl Impl(UnityFacade.View view) { return (ViewImpl)view.getImpl(); }
		static string Text(UnityFacade.View view)
		{
			NewGUIRectMesh mesh = Impl(view).GetComponent<NewGUIRectMesh>();
			return (string)typeof(NewGUIRectMesh).GetField("text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mesh);
		}
		/// <summary>
		/// The first vertex colour stands for the whole view's tint.
		/// </summary>
		static Color Tint(UnityFacade.View view) { return Impl(view).GetComponent<NewGUIRectMesh>().mesh.colors[0]; }

		[Fact]
		public void StatsAchievementsListsEveryAchievementWithItsPercentScrollsAndClosesBackToStats()
		{
			using (var h = new Harness())
			{
				h.Launch();
				// Three caught snakes are expected to read 30% on the first achievement and 15% on
				// the second.
				PlayerPrefs.SetInt("SnakeTypeCaught[-1]", 3);
				// The first tap opens Stats from the main menu, the second opens Achievements from
				// Stats.
				h.Run("wait 6", "tap 179 29", "wait 3", "tap 240 29", "wait 1");
				Assert.Equal(new[] { "Splash", "MainMenu", "Stats", "Achievements" }, h.Scenes);

				var table = Object.FindObjectOfType<TableViewImpl>();
				Achievement[] achievements = Game.GetInstance().achievements;
				Assert.Equal(achievements.Length, table.getDataSource().numberOfCells(table));
				var first = (AchievementOverviewCell)table.getCellAtRow(0);
				Assert.Equal(new[] { "Caught 10 snakes", "30%", "UI/Images/caught10" }, new[] { Text(first.name), Text(first.progress), Impl(first.icon).BackgroundImage });
				Assert.Equal("15%", Text(((AchievementOverviewCell)table.getCellAtRow(1)).progress));
				// Rows get cells only as they come into view: row 5 has none yet, while row 7 has
				// one after the drag.
				Assert.Null(table.getCellAtRow(5));

				// A drag up by 220 points scrolls the rows: the first ones leave, the next ones come in.
				h.Run("press 240 40", "move 240 100", "move 240 180", "move 240 260", "release", "wait 1");
				// The press moves 220 points, from 40 to 260, and the table scrolls by that much.
				Assert.Equal(220, table.getScrollValue(), 2);
				Assert.False(Impl(first).isVisible());
				var eighth = (AchievementOverviewCell)table.getCellAtRow(7);
				Assert.True(Impl(eighth).isVisible());
				Assert.Equal(achievements[7].title, Text(eighth.name));

				// An oversized value scrolls to the end, which creates the last row's cell.
				table.scrollToValue(float.MaxValue);
				var last = (AchievementOverviewCell)table.getCellAtRow(achievements.Length - 1);
				Assert.Equal(achievements.Last().title, Text(last.name));

				// The tap at the top-right corner closes the list back to Stats.
				h.Run("tap 458 298", "wait 2");
				Assert.Equal("Stats", h.Scenes.Last());
			}
		}

		[Fact]
		public void AchievementsAreDrawnInRenderOrderWhereTheCameraFitsTheLayoutUnderTheBanner()
		{
			using (var h = new Harness())
			{
				h.Launch();
				// The screen size is set before the scene loads, so the layout is built at twice
				// 480x320.
				UnityEngine.Screen.width = 960;
				UnityEngine.Screen.height = 640;
				UnityEngine.Application.LoadLevel("Achievements");
				h.Run("wait 0.1");
				Object.FindObjectOfType<AchievementDisplay>().QueueItem("First", "One", new Texture2D(48, 48) { name = "badge" }, 0);
				h.Run("wait 2");
				List<GUIDraw> draws = GUI.LastFrame.ToList();
				int firstRow = draws.FindIndex(d => d.texture == "AchievementCellBack");
				// The window's and the table's backgrounds lie under the rows; the banner (GUI.depth -1) over everything.
				Assert.InRange(draws.FindLastIndex(d => d.rect.width == 960 && d.rect.height >= 552), 0, firstRow - 1);
				Assert.True(draws.FindIndex(d => d.texture == "badge") > draws.FindLastIndex(d => d.texture == "FontPage"));
				// The exit button is 88 pixels square at the top-right, 960 - 88 = 872 across. The
				// tap at y 596 from the bottom is 44 from the top, the button's centre.
				Assert.Contains(draws, d => d.texture == "SharedExitButton" && d.rect.Equals(new Rect(872, 0, 88, 88)));
				h.Run("tap 916 596", "wait 1");
				Assert.Equal("Stats", h.Scenes.Last());
			}
		}

		[Fact]
		public void ImageNamedFindsAnImageByItsNameWithOrWithoutTheExtension()
		{
			using (var h = AtAchievements())
			{
				// The .png extension is optional, and the result is the path under UI/Images.
				Assert.Equal("UI/Images/AchievementCellBack", ui.Image.imageNamed("AchievementCellBack.png").fileName());
				Assert.Equal("UI/Images/AchievementCellBack", ui.Image.imageNamed("AchievementCellBack").fileName());
			}
		}

		[Fact]
		public void LoadXibBuildsTheTreeSetsOutletsAndColoursAndGivesAPlaceholderForAMissingFile()
		{
			using (var h = AtAchievements())
			{
				var shop = new ShopViewController();
				// loadXIB returns the file's root views and fills the owner's outlets, public and
				// private, from the XIB.
				UnityFacade.View[] roots = UISystem.loadXIB("Shop.xib", shop);
				Assert.Same(shop.view, Assert.Single(roots));
				Assert.Same(Impl(shop.containerForAll), Impl(shop.view).subviews[0]);
				Assert.Same(Impl(shop.topHeader), Impl(shop.closeButton).viewParent);
				Assert.IsType<TableViewImpl>(Impl(shop.container).subviews[0]);
				Assert.IsType<Checkbox>(typeof(ShopViewController).GetField("bottomBarBtn1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(shop));
				// Colours are checked after a frame, once the meshes have been given them.
				h.Run("wait 0.1");
				Assert.Equal(Color.white, Tint(shop.view));
				Assert.Equal(new Color(0, 127 / 255f, 1, 1), Tint(shop.topHeader));

				// A missing file yields a single 1x1 placeholder instead of an error.
				UnityFacade.View placeholder = Assert.Single(UISystem.loadXIB("Missing.xib", null));
				Assert.Equal(new[] { 1f, 1f }, new[] { placeholder.getWidth(), placeholder.getHeight() });

				// A window's children are kept: Default.xib with a window for its root, from another data folder.
				string resources = Path.Combine(h.Dir, "Resources", "UI");
				Directory.CreateDirectory(resources);
				// The copy is read from the current data folder before dataPath is switched to the
				// test's folder.
				string xib = File.ReadAllText(Path.Combine(UnityEngine.Application.dataPath, "Resources", "UI", "Default.xib.txt"));
				File.WriteAllText(Path.Combine(resources, "Default.xib.txt"), xib.Replace("\"IBUIView\" id=\"2\"", "\"IBUIWindow\" id=\"2\""));
				UnityEngine.Application.dataPath = h.Dir;
				UnityFacade.View window = Assert.Single(UISystem.loadXIB("Default.xib", null));
				Assert.IsType<ui.Window>(window);
				Assert.Equal(3, Impl(window).subviews.Count);
			}
		}

		[Fact]
		public void XibColoursAndAlphaReadTheSameWhereTheDecimalSeparatorIsAComma()
		{
			// A culture that swaps the decimal and group separators checks that colour and alpha
			// values parse the same whatever the current culture.
			CultureInfo culture = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
			comma.NumberFormat.NumberDecimalSeparator = ",";
			comma.NumberFormat.NumberGroupSeparator = ".";
			using (var h = AtAchievements())
			{
				try
				{
					CultureInfo.CurrentCulture = comma;
					var shop = new ShopViewController();
					UISystem.loadXIB("Shop.xib", shop);
					h.Run("wait 0.1");
					Assert.Equal(new Color(0, 127 / 255f, 1, 1), Tint(shop.topHeader));
					Assert.Equal(0.5f, new UIBackgroundColor { value = "#FF8000:0.5" }.a);
				}
				finally
				{
					// The culture is put back even if an assert fails, so later tests parse as
					// before.
					CultureInfo.CurrentCulture = culture;
				}
			}
		}

		[Fact]
		public void ShowShopShowsShopXibsControllerWithItsThirtyFiveRows()
		{
			using (var h = AtAchievements())
			{
				ShopSystem.showShop();
				h.Run("wait 0.1");
				ShopViewController shop = ShopSystem.shopViewController;
				Assert.Same(ShopSystem.rootWindow.getImpl(), Impl(shop.view).viewParent);
				var table = (TableViewImpl)Impl(shop.container).subviews[0];
				Assert.Equal(35, table.getDataSource().numberOfCells(table));
				table.scrollToValue(float.MaxValue);
				// 35 rows of 44 points less a 392-point view give 1540 - 392 = 1148 at the end.
				Assert.Equal(35 * 44 - 392, table.getScrollValue(), 2);
				Assert.IsType<ui.TableViewCell>(table.getCellAtRow(34));
				Assert.True(Impl(table.getCellAtRow(34)).isVisible());

				// Close takes the shop and its window off the screen; the next showShop builds it again.
				Rect close = Impl(shop.closeButton).newGuiComponent.AbsoluteBounds();
				// Bounds count down from the top of a 320-high screen while taps count from the
				// bottom, hence 320 - y.
				string tapClose = "tap " + close.center.x + " " + (320 - close.center.y);
				h.Run(tapClose, "wait 0.1");
				Assert.DoesNotContain(h.Lines, line => line.Contains("Collection was modified"));
				Assert.False(Impl(ShopSystem.rootWindow).isVisible());
				Assert.True(Impl(shop.view).IsDestroyed());
				// The closed shop takes no more touches and its indicator stops.
				h.Run(tapClose, "wait 0.3");
				Assert.DoesNotContain(h.Lines, line => line.Contains("Cannot remove") || line.Contains("no NewGUIRectMesh"));
				// Showing again builds a new controller and shows the root window, without the
				// achievement view reporting itself already created.
				ShopSystem.showShop();
				Assert.NotSame(shop, ShopSystem.shopViewController);
				Assert.True(Impl(ShopSystem.rootWindow).isVisible());
				Assert.DoesNotContain("AchievementView allready created ", h.Lines);
			}
		}

		[Fact]
		public void FBAuthDialogShowsItsContentRowAndItsLoginButtonLogsTheClick()
		{
			using (var h = AtAchievements())
			{
				var dialog = new FBAuthDialog();
				dialog.initWithNibName("FBAuthDialog.xib");
				// The dialog's view is added under the root window so its table lays out and
				// draws.
				ui.Window.GetRoot().addSubview(dialog.view);
				h.Run("wait 0.1");
				var table = (TableViewImpl)Impl(dialog.container).subviews[0];
				FBAuthDialogContent content = Assert.IsType<FBAuthDialogContent>(table.getCellAtRow(0));
				Assert.True(Impl(content).isVisible());
				Assert.Equal(120, table.getDelegate().getHeightForCellAtIndex(table, 0));

				// y 146 from the bottom hits the login button. reloadData between the two taps
				// keeps the same content cell, and both clicks are logged.
				h.Run("tap 240 146");
				table.reloadData();
				Assert.Same(content, table.getCellAtRow(0));
				h.Run("tap 240 146");
				Assert.Equal(2, h.Lines.Count(line => line == "Login button clicked"));
			}
		}

		[Fact]
		public void NavigationControllerLoadsDefaultXibAndHoldsTheRootViewInItsContainer()
		{
			using (var h = AtAchievements())
			{
				var root = new ViewController();
				root.view = ui.View.alloc().initWithFrame(Frame.make(0, 0, 100, 100));
				// initWithRootViewController loads the controller's own view and places the root
				// view inside its container.
				NavigationController navigation = new NavigationController().initWithRootViewController(root);
				Assert.NotNull(navigation.view);
				Assert.NotNull(navigation.navigationBarBackground);
				Assert.Same(Impl(navigation.container), Impl(root.view).viewParent);
			}
		}

		[Fact]
		public void ActivityIndicatorShowsItsSixteenFramesAtATenthOfASecondEach()
		{
			using (var h = AtAchievements())
			{
				var indicator = (ActivityIndicatorView)ActivityIndicatorView.alloc().initWithFrame(Frame.make(0, 0, 20, 20));
				Assert.Equal("UI/Images/UIActivityIndicatorViewStyleGraySmall_0", Impl(indicator).BackgroundImage);
				// The first 0.1 s still shows frame 0, then each tick advances one frame and wraps
				// after 15: tick 17 shows (17 - 1) % 16 = 0.
				for (int tick = 1; tick <= 17; tick++)
				{
					h.Run("wait 0.1");
					Assert.Equal("UI/Images/UIActivityIndicatorViewStyleGraySmall_" + (tick - 1) % 16, Impl(indicator).BackgroundImage);
				}
				// Stopping rewinds to frame 0; starting again shows frame 1 after 0.1 s.
				indicator.stopAnimating();
				h.Run("wait 0.3");
				Assert.Equal("UI/Images/UIActivityIndicatorViewStyleGraySmall_0", Impl(indicator).BackgroundImage);
				indicator.startAnimating();
				h.Run("wait 0.1");
				Assert.Equal("UI/Images/UIActivityIndicatorViewStyleGraySmall_1", Impl(indicator).BackgroundImage);
			}
		}

		[Fact]
		public void RepeatingTimerFiresOnItsIntervalAndAOneShotOnce()
		{
			using (var h = AtAchievements())
			{
				int repeats = 0, once = 0;
				// Over 2 s a 0.22 s interval fires 9 times, since 9 * 0.22 = 1.98. The
				// non-repeating timer fires once.
				ui.Timer.scheduledTimerWithTimeInterval(0.22f, null, Selector.selector(t => repeats++), null, true);
				ui.Timer.scheduledTimerWithTimeInterval(0.22f, null, Selector.selector(t => once++), null, false);
				h.Run("wait 2");
				Assert.Equal(new[] { 9, 1 }, new[] { repeats, once });
			}
		}

		[Fact]
		public void LocalizationReadsTheStringsFileItIsGiven()
		{
			using (var h = AtAchievements())
			{
				Directory.CreateDirectory(Path.Combine(h.Dir, "Resources"));
				// The file holds a comment and two quoted pairs. A key missing from the file comes
				// back as itself.
				File.WriteAllText(Path.Combine(h.Dir, "Resources", "Game.strings"), "/* menu */\n \"play\" = \"Play\";\n \"stats\" = \"Statistics\";\n");
				// dataPath points Localization at the test folder's Resources.
				UnityEngine.Application.dataPath = h.Dir;
				Localization.setup("Game");
				Assert.Equal(new[] { "Play", "Statistics", "credits" }, new[] { Localization.Get("play"), Localization.Get("stats"), Localization.Get("credits") });
			}
		}

		[Fact]
		public void TextFieldShowsTheTextTheParserGivesItAndButtonAndTextFieldNoneWithoutProperties()
		{
			using (var h = AtAchievements())
			{
				// The parser drops the single quotes around the value.
				var properties = new Dictionary<string, UIProperty> { { "textfield", new UIValue { value = "'Your name'" } } };
				Assert.Equal("Your name", Text(TextField.alloc(properties).initWithFrame(Frame.make(0, 0, 100, 20))));
				// Without properties, both a text field and a button show empty text.
				Assert.Equal("", Text(TextField.alloc().initWithFrame(Frame.make(0, 0, 100, 20))));
				Assert.Equal("", Text(ui.Button.alloc().initWithFrame(Frame.make(0, 0, 100, 20))));
			}
		}

		[Fact]
		public void TheRootWindowIsMadeOnceAndAViewAddedUnderAnotherParentLeavesTheOldOne()
		{
			using (var h = AtAchievements())
			{
				ui.Window root = ui.Window.GetRoot();
				UnityFacade.View first = ui.View.alloc().initWithFrame(Frame.make(0, 100, 40, 40));
				UnityFacade.View second = ui.View.alloc().initWithFrame(Frame.make(200, 100, 40, 40));
				UnityFacade.View moved = ui.View.alloc().initWithFrame(Frame.make(0, 0, 20, 20));
				moved.getImpl()._setBackgroundImage("UIActivityIndicatorViewStyleGraySmall_0.png");
				root.addSubview(first);
				root.addSubview(second);
				first.addSubview(moved);
				// Adding moved under second takes it out of first's subviews, and its image is
				// drawn only once.
				second.addSubview(moved);
				h.Run("wait 0.1");
				Assert.DoesNotContain(Impl(moved), Impl(first).subviews);
				Assert.Single(GUI.LastFrame, d => d.texture == "UIActivityIndicatorViewStyleGraySmall_0");
				// There is one root window, the list's: hiding it hides the list too.
				ui.Window.GetRoot().setVisible(false);
				Assert.False(Object.FindObjectOfType<TableViewImpl>().ShouldBeRendered());
			}
		}

		/// <summary>
		/// A data source and a delegate in one object. It reports ten 50-point rows, counts the
		/// cells it makes in Cells, and records show, hide and select events in Events.
		/// </summary>
		class Rows : UnityFacade.TableViewDataSource, UnityFacade.TableViewDelegate
		{
			public readonly List<string> Events = new List<string>();
			public int Count = 10, Cells;
			public int numberOfCells(UnityFacade.TableView table) { return Count; }
			public ui.TableViewCell cellForRow(UnityFacade.TableView table, int row) { Cells++; return (ui.TableViewCell)ui.TableViewCell.alloc().initWithFrame(Frame.make(0, 0, 10, 10)); }
			public int getHeightForCellAtIndex(UnityFacade.TableView table, int row) { return 50; }
			public void willDisplayCellAtIndex(UnityFacade.TableView table, int row) { Events.Add("show " + row); }
			public void cellHidden(UnityFacade.TableView table, int row) { Events.Add("hide " + row); }
			public void didSelectCellAtRow(UnityFacade.TableView table, int row) { Events.Add("select " + row); }
		}

		[Fact]
		public void TableViewShowsAndHidesRowsAsTheyScrollSelectsATappedRowAndScrollsByItsBar()
		{
			using (var h = AtAchievements())
			{
				var rows = new Rows();
				var table = (ui.TableView)ui.TableView.alloc().initWithFrame(Frame.make(0, 0, 200, 100));
				table.dataSource = rows;
				table._delegate = rows;
				table.reloadData();
				ui.Window.GetRoot().addSubview(table);
				// The 200x100 table sits at the top. y 245 from the bottom is 75 from the top,
				// inside row 1 (50 to 100), and rows 0 and 1 are shown.
				h.Run("wait 0.1", "tap 100 245");
				Assert.Equal(new[] { "show 0", "show 1", "select 1" }, rows.Events);

				rows.Events.Clear();
				// Dragging up by 50 scrolls by 50: row 2 comes into view and row 0, now fully
				// above, is hidden.
				h.Run("press 100 250", "move 100 275", "move 100 300", "release", "wait 0.1");
				var impl = (TableViewImpl)table.getImpl();
				Assert.Equal(50, impl.getScrollValue(), 2);
				Assert.Equal(new[] { "show 2", "hide 0" }, rows.Events);

				// The bar is 100 x 100 / 500 = 20 long and 80 of track stand for 400 of scrolling.
				impl.setScrollBars(true, true);
				// The bar sits at x 197 near the right edge. Dragging it 40 down scrolls 40 * 400
				// / 80 = 200 more, so 50 + 200 = 250.
				h.Run("wait 0.1", "press 197 300", "move 197 280", "move 197 260", "release");
				Assert.Equal(250, impl.getScrollValue(), 2);

				// A reload takes the count and the cells from the data source again and drops the old cells.
				UnityFacade.View old = impl.getCellAtRow(5);
				rows.Count = 3;
				rows.Cells = 0;
				table.reloadData();
				// With three rows, 150 points in a 100-point view, the scroll of 250 comes back to
				// the end, 50. Only the two visible rows get cells.
				Assert.Equal(50, impl.getScrollValue(), 2);
				Assert.Equal(2, rows.Cells);
				Assert.DoesNotContain(Impl(old), impl.subviews);
				rows.Events.Clear();
				// y 295 is 25 from the top; adding the scroll of 50 gives 75, which is row 1.
				h.Run("tap 100 295");
				Assert.Equal(new[] { "select 1" }, rows.Events);
			}
		}
	}
}
