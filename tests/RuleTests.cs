/*
 * Calls the form's private helpers by reflection to check three things: the bracketed field
 * syntax, the module's element index and wrapped text drawing.
 */
using System.Drawing;
using Xunit;

namespace Project1.Tests
{
	public class RuleTests
	{
		[Fact]
		public void DataLoadReadsEachField()
		{
			using (Main form = new Main())
			{
				// p splits "7.8" into x and y, and r reads four dot-separated numbers. In f, the
				// last part set to 1 makes the font bold.
				Main.TData d = (Main.TData) Drive.Call(form, "DataLoad", "T:t[Слово]u[P]l[12]n[345]p[7.8]r[1.2.3.4]f[Times.14.1]");
				Assert.Equal("T", d.typ);
				Assert.Equal("Слово", d.t);
				Assert.Equal("P", d.u);
				Assert.Equal(12, d.l);
				Assert.Equal(345, d.n);
				Assert.Equal(7, d.p.x);
				Assert.Equal(8, d.p.y);
				Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { d.r.Left, d.r.Top, d.r.Right, d.r.Bottom });
				Assert.Equal(14, d.f.Size);
				Assert.True(d.f.Bold);
			}
		}

		[Fact]
		public void ModuleParseFindsElementsAndSkipsResourceBytes()
		{
			using (Main form = Drive.Open())
			{
				// Element 11 returns its header line and its text line.
				Main.TStruct page = (Main.TStruct) Drive.Call(form, "LoadElement", 11);
				Assert.Equal(new[] { "H:l[11]u[P]t[Импульс]n[0]", "T:t[Импульс тела равен произведению массы на скорость. Сила меняет импульс.]r[5.5.235.235]f[Times.12.0]" }, page.Text.ToArray());

				// The picture's bytes hold "|H:l[21]...|E": skipped, it is no element.
				Assert.Equal(-1, Drive.Get<Main.TStrInd[]>(form, "Struct")[21].Start);
				// Resource 20 decodes to a 100×60 bitmap.
				Bitmap picture = (Bitmap) Drive.Call(form, "ResurseLoad", 20);
				Assert.Equal(new Size(100, 60), picture.Size);
			}
		}

		/// <summary>
		/// Returns the lowest row that holds dark ink left of right. Text on a second line pushes
		/// this value down.
		/// </summary>
		private static int InkBottom(Main form, string text, int right)
		{
			Main.TRect r = new Main.TRect();
			r.Right = right;
			r.Bottom = 200;
			Bitmap page = (Bitmap) Drive.Call(form, "DrawTextX", new Bitmap(240, 200), text, r, new Font("Times New Roman", 12));
			int bottom = 0;
			for (int y = 0; y < page.Height; y++)
			{
				for (int x = 0; x < right; x++)
				{
					if (page.GetPixel(x, y).GetBrightness() < 0.5)
					{
						bottom = y;
					}
				}
			}
			return bottom;
		}

		[Fact]
		public void DrawTextXWrapsAndBreaksLines()
		{
			using (Main form = new Main())
			{
				int line = InkBottom(form, "Сила тела", 240);
				Assert.True(line > 5);
				// A 50-pixel width forces "Сила тела" onto two lines.
				Assert.True(InkBottom(form, "Сила тела", 50) > line + 5);
				// "~#13;" breaks the line even at full width.
				Assert.True(InkBottom(form, "Сила~#13;тела", 240) > line + 5);
			}
		}
	}
}
