/*
 * Drives the Main form end to end through Drive, then reads its private fields to check what each
 * screen holds. Taps pick a list row by its y value: in the menu, y 10, 58, 106 and 150 reach
 * successive entries. Button presses and holds go through the form's PictureBox fields, and each
 * held tick is one repaint. Every Drive step settles the slide before the next assertion reads
 * state.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Project1.Tests
{
	public class MainTests
	{
		/// <summary>
		/// Checks the current screen number and the number of screens in the list.
		/// </summary>
		private static void AssertScreen(Main form, int page, int pagecount)
		{
			Assert.Equal(page, Drive.Get<int>(form, "page"));
			Assert.Equal(pagecount, Drive.Get<int>(form, "pagecount"));
		}

		/// <summary>
		/// Treats a pixel as the page's red mark when red is high and green and blue are low.
		/// </summary>
		private static bool Red(Color c)
		{
			return c.R > 200 && c.G < 100 && c.B < 100;
		}

		[Fact]
		public void StartListsTheSampleModule()
		{
			// Without a tap, the form starts on the module list, and row 1 is the sample module.
			using (Main form = new Main())
			{
				Assert.Equal("Физика", Drive.Row(form, 1));
				Assert.Equal("M", Drive.Get<Main.zap[]>(form, "mas")[1].type);
			}
		}

		[Fact]
		public void TappingTheModuleOpensItsRootFolder()
		{
			using (Main form = Drive.Open())
			{
				Assert.Equal("F", Drive.Get<string>(form, "regime"));
				Assert.Equal("Механика", Drive.Row(form, 1));
				Assert.Equal("Оптика", Drive.Row(form, 7));
				// The root folder shows "Оптика" at row 7 on screen 1 of 2.
				AssertScreen(form, 1, 2);
			}
		}

		[Fact]
		public void BrowseFoldersAndScreens()
		{
			using (Main form = Drive.Open())
			{
				// Up on the root folder stays where it is.
				Drive.Press(form, "Up");
				Assert.Equal("Механика", Drive.Row(form, 1));

				Drive.Tap(form, 10);
				Assert.Equal("Законы Ньютона", Drive.Row(form, 1));
				Drive.Press(form, "Up");
				Assert.Equal("Механика", Drive.Row(form, 1));

				Drive.Tap(form, 10);
				// The arrow key leaves the subfolder just as the Up button does.
				Drive.Raise(form, "OnKeyDown", new KeyEventArgs(Keys.Up));
				Drive.Settle(form);
				Assert.Equal("Механика", Drive.Row(form, 1));

				Drive.Hold(form, "Next", 15);
				AssertScreen(form, 2, 2);
				// Next on the last screen stays on it.
				Drive.Hold(form, "Next", 15);
				AssertScreen(form, 2, 2);
				Drive.Hold(form, "Back", 15);
				AssertScreen(form, 1, 2);

				// Thirteen entries, then twelve: the last screen holds no row of the longer list.
				Drive.Hold(form, "Next", 15);
				Drive.Tap(form, 106);
				Drive.Tap(form, 10);
				Assert.Equal("Линза", Drive.Row(form, 12));
				// Row 13 is empty, so rows from the longer list do not remain.
				Assert.Equal("", Drive.Row(form, 13));
				AssertScreen(form, 1, 3);
			}
		}

		[Fact]
		public void ReadAPageAndScrollIt()
		{
			using (Main form = Drive.Open())
			{
				Drive.Tap(form, 58);
				Assert.Equal("P", Drive.Get<string>(form, "regime"));
				Bitmap page = Drive.Get<Bitmap>(form, "PageImg");
				// At 440 pixels the page is taller than the 320-pixel screen, so it can scroll.
				Assert.Equal(440, page.Height);
				Assert.True(Red(page.GetPixel(75, 305)));
				bool ink = false;
				// Looks for dark text ink along row 14 near the left edge.
				for (int x = 5; x < 120; x++)
				{
					ink |= page.GetPixel(x, 14).GetBrightness() < 0.5;
				}
				Assert.True(ink);

				Drive.Hold(form, "Next", 12);
				int y = Drive.Get<int>(form, "PageY");
				Assert.True(y > 60);
				Drive.Paint(form);
				// The last frame shows the page shifted up by PageY, so the mark appears at 305
				// minus y.
				Assert.True(Red(Drive.Get<Main.TAnimPage>(form, "AnimPage").Last.GetPixel(75, 305 - y)));
				Drive.Hold(form, "Back", 12);
				Assert.Equal(0, Drive.Get<int>(form, "PageY"));

				// Dragging from y 200 to 100 scrolls the page by exactly those 100 pixels.
				Drive.Raise(form, "OnMouseDown", Drive.At(200));
				Drive.Raise(form, "OnMouseMove", Drive.At(100));
				Drive.Raise(form, "OnMouseUp", Drive.At(100));
				Assert.Equal(100, Drive.Get<int>(form, "PageY"));

				Drive.Press(form, "Up");
				Assert.Equal("F", Drive.Get<string>(form, "regime"));
				// Up from a page returns to its folder, where the page's entry is row 2.
				Assert.Equal("Схема опыта", Drive.Row(form, 2));
			}
		}

		[Fact]
		public void MenuClosesBackOnTheScreenThatWasLeft()
		{
			using (Main form = Drive.Open())
			{
				Drive.Hold(form, "Next", 15);
				Drive.Press(form, "Opt");
				Assert.Equal("S", Drive.Get<string>(form, "regime"));
				Assert.Equal("О программе", Drive.Row(form, 1));
				// A second Opt closes the menu and restores screen 2 of the folder.
				Drive.Press(form, "Opt");
				Assert.Equal("F", Drive.Get<string>(form, "regime"));
				Assert.Equal("Энергия", Drive.Row(form, 6));
				AssertScreen(form, 2, 2);

				Drive.Press(form, "Opt");
				// A tap at y 200, where no menu entry in these tests sits, also closes the menu.
				Drive.Tap(form, 200);
				Assert.Equal("F", Drive.Get<string>(form, "regime"));
				AssertScreen(form, 2, 2);
				Drive.Hold(form, "Back", 15);
				AssertScreen(form, 1, 2);
			}
		}

		[Fact]
		public void AboutShowsItsLinesAndUpReturnsToTheMenu()
		{
			using (Main form = Drive.Open())
			{
				Drive.Press(form, "Opt");
				Drive.Tap(form, 10);
				Assert.Equal("Версия: 2.0", Drive.Row(form, 1));
				Assert.Equal("Автор: Sample Author", Drive.Row(form, 2));
				Assert.Equal("Сайт: site.example", Drive.Row(form, 3));
				Drive.Press(form, "Up");
				Assert.Equal("О программе", Drive.Row(form, 1));
			}
		}

		[Fact]
		public void SearchListsThePagesThatHoldTheText()
		{
			using (Main form = Drive.Open())
			{
				// FindText only reports Visible once its form is shown.
				form.Show();
				Drive.Press(form, "Opt");
				Drive.Tap(form, 58);
				TextBox find = Drive.Get<TextBox>(form, "FindText");
				Assert.True(find.Visible);
				Microsoft.WindowsCE.Forms.InputPanel keyboard = Drive.Get<Microsoft.WindowsCE.Forms.InputPanel>(form, "inputPanel1");
				// Each tap at y 150 toggles the on-screen keyboard.
				Drive.Tap(form, 150);
				Assert.True(keyboard.Enabled);
				Drive.Tap(form, 150);
				Assert.False(keyboard.Enabled);

				find.Text = "квант";
				Drive.Tap(form, 200);
				Assert.Equal("", Drive.Row(form, 1));
				// A search with no match shows no rows and zero screens.
				AssertScreen(form, 1, 0);

				Drive.Press(form, "Up");
				// Mixed case still finds pages that say "Сила", so matching ignores case.
				find.Text = "СиЛА";
				Drive.Tap(form, 200);
				Assert.Equal("Законы Ньютона", Drive.Row(form, 1));
				Assert.Equal("Импульс", Drive.Row(form, 2));
				Assert.Equal("", Drive.Row(form, 3));

				Drive.Tap(form, 58);
				Assert.Equal("P", Drive.Get<string>(form, "regime"));
				// "Импульс" is element 11 in the sample module.
				Assert.Equal(11, Drive.Get<int>(form, "CurrentPage"));
			}
		}

		[Fact]
		public void ChooseModuleListsTheModulesAgain()
		{
			using (Main form = Drive.Open())
			{
				Drive.Press(form, "Opt");
				// The third menu entry goes back to the module list.
				Drive.Tap(form, 106);
				Assert.Equal("Физика", Drive.Row(form, 1));
				Drive.Tap(form, 10);
				Assert.Equal("Механика", Drive.Row(form, 1));
				AssertScreen(form, 1, 2);
			}
		}

		[Fact]
		public void ExitEndsTheApplication()
		{
			// Exit has to end Application.Run, so the form runs on its own STA thread. The thread
			// is a background thread, so a loop that never ends cannot keep the test process
			// alive.
			Thread ui = new Thread(() =>
			{
				Main form = new Main();
				form.Shown += (sender, e) =>
				{
					Drive.Press(form, "Opt");
					Drive.Tap(form, 150);
				};
				Application.Run(form);
			});
			ui.IsBackground = true;
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			Assert.True(ui.Join(30000));
		}
	}
}
