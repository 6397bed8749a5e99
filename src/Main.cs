/*
 * Browses content modules stored as files in a "Base" folder next to the executable, on a 240x320
 * Windows CE screen. At startup the module files are listed; tapping one reads it, transforms its
 * bytes with Zach, decodes them as code page 1251 text and indexes its '|'-delimited records into
 * Struct by link number. DataLoad parses record fields into TData; folders become five-row lists
 * in mas, and pages are rendered into PageImg by DrawTextX plus image resources. Handlers prepare
 * AnimPage.Next and set a slide direction; Main_Paint, invalidated every 50 ms by the timer,
 * slides Last out and Next in, then copies Next into Last. regime decides which handlers act.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.IO;
using System.Text;
using System.Reflection;

namespace Project1
{
	public class Main : System.Windows.Forms.Form
	{
		/// <summary>
		/// Upper bound on record indices scanned by init, ClearComponent and Find. Struct, Dir and
		/// SetupDir each have MaxStr + 1 slots.
		/// </summary>
		private const int MaxStr = 100000;

		/// <summary>
		/// Pixels moved per paint tick, both in slides and in page scrolling. 240 / 24 = 10 ticks
		/// per slide, so move lands exactly on -240 and the equality test in Main_Paint can end the
		/// slide; a value that does not divide 240 would never match.
		/// </summary>
		private const int X_Speed = 24;
		/// <summary>
		/// Left margin of the progress bar. LoadComponent also divides by it, so the bar is
		/// refreshed about every 1/15 of the text.
		/// </summary>
		private const int X_Otst = 15;

		/// <summary>
		/// Negative ids used in SetupDir and mas[].ind to name setup screens and setup rows.
		/// X_SetupList is the root setup menu.
		/// </summary>
		private const int X_SetupList = -101;
		private const int X_SetupList_Exit = -1;
		private const int X_SetupList_Mod = -2;
		private const int X_SetupList_Back = -3;
		private const int X_SetupList_Find = -4;
		private const int X_SetupList_Find_Start = -5;
		private const int X_SetupList_Find_Text = -6;
		private const int X_SetupList_Find_Keyboard = -7;
		private const int X_SetupList_Find_End = -8;
		private const int X_SetupList_About = -9;
		/// <summary>
		/// Vertical position of the progress bar, which is drawn one pixel above it.
		/// </summary>
		private const int X_YPos = 150;



		/// <summary>
		/// Single-character markers compared by their first character against the decoded text and
		/// the DataLoad field keys. S_I '|' delimits records and segments, S_Rzd ':' ends a type
		/// prefix, and S_Loading is used as a regime value.
		/// </summary>
		private string S_Link = "L";
		private string S_Loading = "L";
		private string S_Font = "f";
		private string S_mLink = "l";
		private string S_mText = "t";
		private string S_End = "E";
		private string S_Head = "H";
		private string S_Dot = ".";
		private string S_Op = "[";
		private string S_Cl = "]";
		private string S_Type = "u";
		private string S_Text = "T";
		private string S_Point = "p";
		private string S_I = "|";
		private string S_Number = "n";
		private string S_Image = "I";
		private string S_Resurse = "R";
		private string S_Floder = "F";
		private string S_Page = "P";
		private string S_Rect = "r";
		private string S_Rzd = ":";
		private string S_Setup = "S";
		/// <summary>
		/// Extension of the module files listed by FileList and opened by LoadComponent.
		/// </summary>
		private string X_FileType = "mrbdf";
		private bool test = false;

		/// <summary>
		/// Dir is the folder navigation stack: Dir[0] holds the depth and Dir[1..depth] hold folder
		/// record indices. SetupDir works the same way for setup screens.
		/// </summary>
		private int[] Dir = new int[100001];
		/// <summary>
		/// Start and End character positions in text for each record index. A Start of -1 marks an
		/// index with no record.
		/// </summary>
		private TStrInd[] Struct = new TStrInd[100001];
		private int[] SetupDir = new int[100001];

		/// <summary>
		/// One list row. type is "F" for a folder, "M" for a module, S_Page for a page or S_Setup
		/// for a setup row. ind is a record index, a file ordinal or a setup id.
		/// </summary>
		public struct zap
		{
			public string type;
			public string name;
			public int ind;
		}

		/// <summary>
		/// mas holds the current list from index 1, and slot z of list page p is mas[(p - 1) * 5 +
		/// z]. While the setup menu is shown, mas2, page2 and pagecount2 keep the saved list.
		/// </summary>
		private zap[] mas = new zap[6660];
		private zap[] mas2 = new zap[6660];
		private int page = 1;
		private int pagecount = 1;
		private int page2 = 1;
		private int pagecount2 = 1;
		/// <summary>
		/// Folder named "Base" beside the module of the running assembly.
		/// </summary>
		private string mainpath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName), "Base");

		/// <summary>
		/// Current screen mode: S_Floder, S_Page, S_Setup or S_Loading. Sregime holds the mode to
		/// return to when setup is closed.
		/// </summary>
		private string regime = "F";
		private string Sregime = "F";
		private int CurrentPage = 0;
		/// <summary>
		/// PageY is the scroll offset into PageImg and stays within 0..PageYMax.
		/// </summary>
		private int PageY = 0;
		private int PageYMax = 0;
		/// <summary>
		/// True while the Next or Back button is held. Main_Paint acts on these flags once per
		/// tick.
		/// </summary>
		private bool NextDown = false;
		private bool BackDown = false;
		public TStruct Element;
		private THead Head;

		private Bitmap Xbutton = new Bitmap(48, 48);
		/// <summary>
		/// Slide state. Last is what is on screen and Next is the incoming picture. The sign of
		/// Speed.X or Speed.Y gives the direction of a horizontal or vertical slide, and move is
		/// the current pixel offset. Loading also means LoadComponent must run once the slide ends.
		/// </summary>
		public struct TAnimPage
		{
			public Bitmap Last;
			public Bitmap Next;
			public Point Speed;
			public int move;
			public int LoadingValue;
			public int LoadingMax;
			public string LoadingName;
			public bool Paint;
			public bool Loading;
		}

		private TAnimPage AnimPage;
		private Assembly execAssem = Assembly.GetExecutingAssembly();
		/// <summary>
		/// LoadingPage holds the message with an empty bar track; LoadingPageFull is the same
		/// picture with a full green bar.
		/// </summary>
		private Bitmap LoadingPage = new Bitmap(240, 240);
		private Bitmap LoadingPageFull = new Bitmap(240, 240);
		private Graphics gScreen;
		/// <summary>
		/// Snapshot of the screen, slid back in when setup is closed.
		/// </summary>
		private Bitmap SBit = new Bitmap(240, 240);
		/// <summary>
		/// Whole rendered page, 240 wide and 240 + PageYMax tall.
		/// </summary>
		private Bitmap PageImg = new Bitmap(240, 240);
		private Font DataFont = new Font("Times New Roman", 12, FontStyle.Regular);
		/// <summary>
		/// text is the decoded module with '|' added at both ends. Code page 1251 is single-byte,
		/// so text position k matches byte k - 1 of b.
		/// </summary>
		public string text = "";
		/// <summary>
		/// Touch Y and PageY at the start of a drag, used by Main_MouseMove.
		/// </summary>
		private int TouthY = 0;
		private int TouthPageY = 0;
		private bool Scrolling = false;
		public byte[] b;
		/// <summary>
		/// A loaded record. T is its type (the u field), Name is its t field, Resurs holds the raw
		/// bytes of a resource, and Text holds its '|'-separated segments.
		/// </summary>
		public struct TStruct
		{
			public string T;
			public string Name;
			public MemoryStream Resurs;
			public bool active;
			public System.Collections.Generic.List<string> Text;
		}

		public struct TPoint
		{
			public int x;
			public int y;
		}

		public struct TRect
		{
			public int Left;
			public int Right;
			public int Top;
			public int Bottom;
		}

		/// <summary>
		/// Fields parsed by DataLoad: t text, u type, typ the prefix before ':', p point, r
		/// rectangle, f font, l link and n number.
		/// </summary>
		public struct TData
		{
			public string t;
			public string u;
			public string typ;
			public TPoint p;
			public TRect r;
			public Font f;
			public int ind;
			public int l;
			public int n;
			public bool active;
		}

		/// <summary>
		/// Header record of a module. start is the link of the root folder.
		/// </summary>
		public struct THead
		{
			public string Name;
			public string FileName;
			public int version;
			public int start;
		}

		public struct TStrInd
		{
			public int Start;
			public int End;
		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel mainpanel;
		private System.Windows.Forms.Timer timer;
		private System.Windows.Forms.PictureBox Board;
		private System.Windows.Forms.TextBox FindText;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
		private System.Windows.Forms.PictureBox Back;
		private System.Windows.Forms.PictureBox Up;
		private System.Windows.Forms.PictureBox Opt;
		private System.Windows.Forms.PictureBox Next;
		private Microsoft.WindowsCE.Forms.HardwareButton hardwareButton;

		/// <summary>
		/// Only when the Base folder exists are the modules listed and page 1 drawn into Last.
		/// Otherwise mas stays empty.
		/// </summary>
		public Main()
		{
			InitializeComponent();
			init();
			if (Directory.Exists(mainpath))
			{
				FileList();
				PaintX(1, ref AnimPage.Last);
				AnimPage.Paint = true;
			}
		}

		/// <summary>
		/// Builds the slide bitmaps and pre-renders both loading screens. Seeds SetupDir with the
		/// root menu, sets the four button images and marks every record slot empty.
		/// </summary>
		private void init()
		{
			this.AnimPage.Speed.X = 0;
			this.AnimPage.Speed.Y = 0;
			this.AnimPage.Last = new Bitmap(240, 240);
			this.AnimPage.Next = new Bitmap(240, 240);
			this.AnimPage.Paint = false;
			this.AnimPage.Loading = false;

			Graphics g = Graphics.FromImage(this.LoadingPage);
			string t = "Идёт загрузка раздела...\nПожалуйста подождите...";

			g.Clear(Color.White);
			Font f = new Font("Times New Roman", 13, FontStyle.Bold);
			// The message height is used to centre it vertically at (240 - height) / 2.
			int y = (int) g.MeasureString(t, f).Height;
			StringFormat s = new StringFormat();
			s.Alignment = StringAlignment.Center;

			g.DrawRectangle(new Pen(System.Drawing.Color.Red, 2), new Rectangle(1, 1, 237, 237));
			g.DrawString(t, f, new SolidBrush(System.Drawing.Color.Red), new Rectangle(0, (240-y)/2, 240, 240), s);
			// The black track has the same position and 210x7 size as the bar from DrawLoad, so
			// the bar covers it exactly.
			g.FillRectangle(new SolidBrush(System.Drawing.Color.Black), new Rectangle(X_Otst, X_YPos - 1, 210, 7));
			g.Dispose();

			Graphics g2 = Graphics.FromImage(this.LoadingPageFull);

			g2.DrawImage(this.LoadingPage, 0, 0);
			g2.DrawImage(DrawLoad(210), X_Otst, X_YPos - 1);
			g2.Dispose();
			// Dir starts with depth 0. SetupDir starts at depth 1 holding X_SetupList, so Opt
			// first opens the root menu.
			this.Dir[0] = 0;
			this.SetupDir[0] = 1;
			this.SetupDir[1] = X_SetupList;
			this.Back.Image = Res("menu", "B1U.PNG");
			this.Up.Image = Res("menu", "B2U.PNG");
			this.Opt.Image = Res("menu", "B3U.PNG");
			this.Next.Image = Res("menu", "B4U.PNG");

			// Start = -1 marks an empty slot. The loop covers 1..MaxStr - 1, so slots 0 and MaxStr
			// keep Start 0.
			for (int i = 1; i <= MaxStr - 1; i++)
			{
				Struct[i].Start = -1;
			}
			this.Element.Text = new System.Collections.Generic.List<string>();
			this.Element.Resurs = new MemoryStream();
		}


		/// <summary>
		/// The first segment, up to the next '|', is the header; DataLoad gives the record's Name
		/// and T. For a resource, D.n bytes are copied from b starting at start - 1. Because text
		/// has an extra leading '|', that is the byte just after the header's delimiter. Any other
		/// record collects the header and then every following segment.
		/// </summary>
		private TStruct LoadElement(int ind)
		{
			TStruct result = new TStruct();
			result.Text = new System.Collections.Generic.List<string>();
			result.Resurs = new MemoryStream();

			result.active = true;
			int start = Struct[ind].Start;
			int pos = this.text.IndexOf(this.S_I, start);
			string s = copy(this.text, start, pos - start);

			start = pos + 1;

			TData D = DataLoad(s);
			result.Name = D.t;
			result.T = D.u;

			if (D.u[0] == this.S_Resurse[0])
			{
				result.Resurs.Write(this.b, start - 1, D.n);
				result.Resurs.Position = 0;

			}
			else
			{
				result.Text.Clear();
				result.Text.Add(s);
				// Each pass takes the segment up to the next '|' and steps past it. The loop stops
				// once start passes Struct[ind].End, which LoadComponent sets just before "|E".
				while (start < Struct[ind].End)
				{
					pos = this.text.IndexOf(this.S_I, start);
					s = copy(this.text, start, pos - start);
					result.Text.Add(s);
					start = pos + 1;
				}
			}

			return result;
		}


		/// <summary>
		/// Left empty so the background is not erased before Main_Paint, which draws the whole
		/// 240x240 area itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}


		/// <summary>
		/// Clears entries 1..Length - 1; entry 0 is left untouched.
		/// </summary>
		private void MasClear()
		{
			int z = 0;
			while (z < this.mas.Length - 1)
			{
				z++;
				this.mas[z].name = "";
				this.mas[z].type = "";
				this.mas[z].ind = 0;
			}
		}


		/// <summary>
		/// Pushes ind onto Dir unless back is set, then loads the folder record. Text[1..] are
		/// links to its children: each child's header gives the row name and type, and its own l
		/// becomes the row ind. mas[z] lines up with Text[z]. pagecount is the ceiling of the child
		/// count over 5, so 7 children give 2 pages.
		/// </summary>
		private void OpenFloder(int ind, bool back)
		{
			this.pagecount = 0;
			int z = 0;
			int i = 0;

			if (back != true)
			{
				this.Dir[0]++;
				this.Dir[this.Dir[0]] = ind;
			}
			MasClear();

			z = 0;
			page = 1;
			i = 0;
			this.Element = LoadElement(ind);
			z = 1;
			while (z < this.Element.Text.Count)
			{
				TData D = DataLoad(this.Element.Text[z]);
				TStruct E = LoadElement(D.l);
				TData F = DataLoad(E.Text[0]);

				this.mas[z].name = F.t;
				this.mas[z].type = F.u;
				this.mas[z].ind = F.l;
				i++;
				z++;
			}
			this.pagecount = i / 5;
			if (i % 5 != 0)
				this.pagecount++;

		}

		/// <summary>
		/// Lists every module file as an "M" row from mas[1], with ind set to the zero-based file
		/// order. Only names and types are cleared first. The page count is again a ceiling: 0
		/// files give 0 pages and 12 give 3.
		/// </summary>
		private void FileList()
		{
			this.pagecount = 0;
			int z = 0;
			int i = 0;
			while (z < this.mas.Length - 1)
			{
				z++;
				this.mas[z].name = "";
				this.mas[z].type = "";

			}

			z = 0;
			this.page = 1;
			string[] files = System.IO.Directory.GetFiles(mainpath, "*." + X_FileType);
			for (z = 0; z <= files.Length - 1; z++)
			{
				this.mas[z + 1].name = Path.GetFileNameWithoutExtension(files[z]);
				this.mas[z + 1].type = "M";
				this.mas[z + 1].ind = z;

			}

			i = z;
			this.pagecount = i / 5;
			if (i % 5 != 0)
				this.pagecount++;
		}

		/// <summary>
		/// Runs every 50 ms. Each repaint advances a slide by one step, so animation speed is tied
		/// to this interval.
		/// </summary>
		private void timer_Tick(object sender, System.EventArgs e)
		{
			this.Invalidate();
		}


		/// <summary>
		/// Writes status text into a fixed 100x11 strip of the Board image, filling it with the
		/// board grey first so earlier text is covered.
		/// </summary>
		private void DrawLabel(string text)
		{
			const int X = 6;
			const int Y = 7;
			const int width = 100;
			const int height = 11;

			// Create the drawing layer
			Graphics graph = Graphics.FromImage(this.Board.Image);
			Brush fill = new SolidBrush(Color.FromArgb(231, 231, 231));
			Font f = new Font("Tahoma", 8, FontStyle.Regular);
			Brush b = new SolidBrush(Color.DarkBlue);

			graph.FillRectangle(fill,X ,Y ,width ,height );
			graph.DrawString(text,
				f,
				b,
				X, Y - 2);

			this.Board.Invalidate();
			// Release the graphics object and its tools

			graph.Dispose();
			fill.Dispose();
			f.Dispose();
			b.Dispose();
		}

		/// <summary>
		/// In page mode ind is the scroll offset, and the strip of PageImg starting at row ind is
		/// copied. Otherwise ind is a 1-based list page, and five 48-pixel rows are drawn. ind 0
		/// outside page mode leaves a white screen. Unless row 2 is the search-text row, the text
		/// box and input panel are hidden.
		/// </summary>
		private void PaintX(int ind, ref Bitmap Screen)
		{
			this.gScreen = Graphics.FromImage(Screen);
			this.gScreen.Clear(System.Drawing.Color.White);

			if (this.regime == this.S_Page)
			{
				this.mas[2].type = "";
				this.DrawLabel("");
				this.gScreen.DrawImage(this.PageImg, 0, 0, new Rectangle(0, ind, 240, ind + 240), GraphicsUnit.Pixel);
			}
			else if (ind > 0)
			{
				this.DrawLabel("Страница " + ind + "/" + this.pagecount);

				int z = 0;
				Font f = new Font("Arial", 13, FontStyle.Bold);
				Brush b = new SolidBrush(System.Drawing.Color.Black);
				Pen p = new Pen(System.Drawing.Color.Black);
				p.Width = 2;
				do
				{
					z++;
					// Row z on page ind: for example page 2, row 3 reads mas[8].
					int z2 = ((ind - 1) * 5 + z);

					if (this.mas[z2].type == "F")
					{
						this.gScreen.DrawString(this.mas[z2].name, f, b, 42, (z - 1) * 48 + 10);
						using (Bitmap ico = this.Res("ico", "Fl.png"))
							this.gScreen.DrawImage(ico, 8, (z - 1) * 48 + 8);

					}

					if (this.mas[z2].type == "M")
					{
						this.gScreen.DrawString(this.mas[z2].name, f, b, 42, (z - 1) * 48 + 10);
						using (Bitmap ico = this.Res("ico", "Mod.png"))
							this.gScreen.DrawImage(ico, 8, (z - 1) * 48 + 8);

					}

					// Setup rows get an icon chosen by id. Rows with no icon, including the search
					// prompt and blank rows, start their text at x = 10.
					if (this.mas[z2].type == this.S_Setup)
					{
						string s = "";

						if (this.mas[z2].ind == X_SetupList_Mod)
						{
							s = "Mod.png";
						}
						if (this.mas[z2].ind == X_SetupList_Back)
						{
							s = "Back.png";
						}
						if (this.mas[z2].ind == X_SetupList_Exit)
						{
							s = "Exit.png";
						}
						if (this.mas[z2].ind == X_SetupList_Find)
						{
							s = "Find.png";
						}
						if (this.mas[z2].ind == X_SetupList_Find_Start)
						{
							s = "Find.png";
						}
						if (this.mas[z2].ind == X_SetupList_About)
						{
							s = "About.png";
						}
						if (this.mas[z2].ind == X_SetupList_Find_Keyboard)
						{
							s = "Keyboard.png";
						}

						if (s != "")
						{
							using (Bitmap ico = this.Res("ico", s))
								this.gScreen.DrawImage(ico, 8, (z - 1) * 48 + 8);
							this.gScreen.DrawString(this.mas[z2].name, f, b, 42, (z - 1) * 48 + 10);
						}
						else
						{
							this.gScreen.DrawString(this.mas[z2].name, f, b, 10, (z - 1) * 48 + 10);
						}

					}

					if (this.mas[z2].type == this.S_Page)
					{
						this.gScreen.DrawString(this.mas[z2].name, f, b, 10, (z - 1) * 48 + 10);
					}
					// Separator under each row at z * 48; five rows fill the 240-pixel height.
					this.gScreen.DrawLine(p, 0, z * 48, 240, z * 48);
				} while (!(z == 5));
				this.gScreen.DrawLine(p, 0, 0, 240, 0);
				this.gScreen.DrawLine(p, 0, 0, 0, 240);
				this.gScreen.DrawLine(p, 240, 0, 240, 240);
				f.Dispose();
				b.Dispose();
				p.Dispose();
			}

			if (this.mas[2].ind != X_SetupList_Find_Text)
			{
				this.FindText.Visible = false;
				this.inputPanel1.Enabled = false;
			}
			this.gScreen.Dispose();
		}

		/// <summary>
		/// Returns a new 210x7 bitmap with bars of length Value in seven green shades, bright in
		/// the middle row and dark at the top and bottom. The caller owns the bitmap.
		/// </summary>
		private Bitmap DrawLoad(int Value)
		{
			Bitmap LoadPath = new Bitmap(210, 7);
			Graphics g = Graphics.FromImage(LoadPath);
			g.DrawLine(new Pen(System.Drawing.Color.FromArgb(0, 55, 0), 1), 0, 0, Value, 0);
			g.DrawLine(new Pen(System.Drawing.Color.FromArgb(0, 155, 0), 1), 0, 1, Value, 1);
			g.DrawLine(new Pen(System.Drawing.Color.FromArgb(0, 205, 0), 1), 0, 2, Value, 2);
			g.DrawLine(new Pen(System.Drawing.Color.FromArgb(0, 235, 0), 1), 0, 3, Value, 3);
			g.DrawLine(new Pen(System.Drawing.Color.FromArgb(0, 205, 0), 1), 0, 4, Value, 4);
			g.DrawLine(new Pen(System.Drawing.Color.FromArgb(0, 155, 0), 1), 0, 5, Value, 5);
			g.DrawLine(new Pen(System.Drawing.Color.FromArgb(0, 55, 0), 1), 0, 6, Value, 6);
			return LoadPath;
		}


		/// <summary>
		/// Redraws b onto the existing bitmap a rather than assigning it, so Last and Next remain
		/// two separate bitmaps.
		/// </summary>
		private void CopyB(ref Bitmap a, Bitmap b)
		{
			using (Graphics g = Graphics.FromImage(a))
			{
				g.Clear(System.Drawing.Color.White);
				g.DrawImage(b, 0, 0);
			}
		}


		/// <summary>
		/// Per-tick state machine. When idle it shows Last, re-rendering from PageY in page mode so
		/// drag scrolling appears. While loading it overlays the progress bar. A held button starts
		/// a vertical slide to the next or previous list page, or scrolls a page by X_Speed. The
		/// sections after that advance any running slide.
		/// </summary>
		private void Main_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (this.AnimPage.Loading == false && this.AnimPage.move == 0 && this.AnimPage.Speed.X == 0 && this.AnimPage.Speed.Y == 0)
			{
				if (this.regime == this.S_Page)
				{
					this.PaintX(this.PageY, ref AnimPage.Last);
				}

				e.Graphics.DrawImage(this.AnimPage.Last, 0, 0);
			}

			if (this.AnimPage.Loading == true && this.AnimPage.move == 0 && this.AnimPage.Speed.X == 0 && this.AnimPage.Speed.Y == 0)
			{
				int Width = 210;

				// Bar length in pixels: LoadingValue 500 of LoadingMax 1000 gives 210 * 500 / 1000
				// = 105.
				int Val = Width * this.AnimPage.LoadingValue / this.AnimPage.LoadingMax;
				e.Graphics.DrawImage(DrawLoad(Val), X_Otst, X_YPos - 1);
			}

			if (this.AnimPage.Speed.X == 0 && this.AnimPage.Speed.Y == 0)
			{
				if (this.NextDown == true)
				{
					// In page mode, or on the last list page, the press scrolls PageY instead,
					// clamped to PageYMax.
					if (this.regime != this.S_Page && this.page != this.pagecount)
					{
						this.page++;
						PaintX(this.page, ref AnimPage.Next);
						this.AnimPage.Speed.Y = 1;
					}
					else
					{
						if (this.PageY < this.PageYMax)
						{
							this.PageY += X_Speed;
							if (this.PageY > this.PageYMax)
								this.PageY = this.PageYMax;
						}
					}
				}

				if (this.BackDown == true)
				{
					if (this.regime != this.S_Page && this.page != 1)
					{
						this.page--;
						PaintX(this.page, ref AnimPage.Next);
						this.AnimPage.Speed.Y = -1;
					}
					else
					{
						this.PageY -= X_Speed;
						if (this.PageY < 0)
							this.PageY = 0;
					}
				}
			}

			// move drops by 24 * sign each tick. Last is drawn at move and Next 240 pixels to its
			// side: with sign 1, Next goes 216, 192 ... 0. When move reaches -240 * sign, Next is
			// copied into Last and the slide stops.
			if (this.AnimPage.Speed.X != 0)
			{
				int znak = this.AnimPage.Speed.X;
				this.AnimPage.move -= X_Speed * znak;
				e.Graphics.DrawImage(this.AnimPage.Last, this.AnimPage.move, 0);
				e.Graphics.DrawImage(this.AnimPage.Next, this.AnimPage.move + 240 * znak, 0);
				if (this.AnimPage.move == -240 * znak)
				{
					this.CopyB(ref AnimPage.Last, AnimPage.Next);
					this.AnimPage.move = 0;
					this.AnimPage.Speed.X = 0;
					if (this.regime == this.S_Setup && this.SetupDir[this.SetupDir[0]] == X_SetupList_Find)
					{
						this.FindText.Visible = true;
					}

					// Chained load. Once the loading screen has slid in, regime becomes S_Loading
					// and LoadComponent runs here, repainting the bar through DoEvents. The
					// full-bar picture then becomes Last and page 1 of the root folder slides in.
					if (this.AnimPage.Loading == true)
					{
						this.regime = this.S_Loading;
						this.AnimPage.LoadingValue = 1;
						this.AnimPage.LoadingMax = 1000;
						LoadComponent(this.AnimPage.LoadingName);
						CopyB(ref AnimPage.Last, LoadingPageFull);
						PaintX(1, ref AnimPage.Next);
						this.AnimPage.Speed.X = 1;
					}
				}
			}

			// Same stepping as the horizontal slide, but vertical. FindText stays visible only
			// while the search-text row is in mas[2].
			if (this.AnimPage.Speed.Y != 0)
			{
				if (this.mas[2].ind != X_SetupList_Find_Text)
				{
					this.FindText.Visible = false;
					this.inputPanel1.Enabled = false;
				}
				int znak = this.AnimPage.Speed.Y;
				this.AnimPage.move -= X_Speed * znak;
				e.Graphics.DrawImage(this.AnimPage.Last, 0, this.AnimPage.move);
				e.Graphics.DrawImage(this.AnimPage.Next, 0, this.AnimPage.move + 240 * znak);
				if (this.AnimPage.move == -240 * znak)
				{
					this.CopyB(ref AnimPage.Last, AnimPage.Next);
					this.AnimPage.move = 0;
					this.AnimPage.Speed.Y = 0;
					if (this.regime == this.S_Setup && this.SetupDir[this.SetupDir[0]] == X_SetupList_Find)
					{
						this.FindText.Visible = true;
					}

				}
			}
		}

		/// <summary>
		/// Pushes ind onto SetupDir unless back is set. It then resets mas[1..11] to blank setup
		/// rows and fills the rows of the requested screen. On the search screen, row 2 carries
		/// X_SetupList_Find_Text so the text box stays visible. X_SetupList_Find_Start fills mas
		/// with results through Find instead.
		/// </summary>
		private void SetupPage(int ind, bool back)
		{
			if (back != true)
			{
				this.SetupDir[0]++;
				this.SetupDir[this.SetupDir[0]] = ind;
			}
			this.pagecount = 0;
			int z = 0;
			int i = 0;
			while (z < 11)
			{
				z++;
				this.mas[z].name = "";
				this.mas[z].type = this.S_Setup;
				this.mas[z].ind = 0;
			}

			z = 0;
			this.page = 1;

			switch (ind)
			{
				case X_SetupList:
					{
						this.mas[1].name = "О программе";
						this.mas[1].ind = X_SetupList_About;

						this.mas[2].name = "Поиск";
						this.mas[2].ind = X_SetupList_Find;

						this.mas[3].name = "Выбор модуля";
						this.mas[3].ind = X_SetupList_Mod;

						this.mas[4].name = "Выход";
						this.mas[4].ind = X_SetupList_Exit;

						this.mas[5].name = "Назад";
						this.mas[5].ind = X_SetupList_Back;
						i = 5;

						this.pagecount = i / 5;
						if (i % 5 != 0)
							this.pagecount++;
					}
					break;
				case X_SetupList_Find:
					{
						this.mas[1].name = "Введите строку поиска:";
						this.mas[2].ind = X_SetupList_Find_Text;
						this.mas[2].name = FindText.Text;

						this.mas[4].name = "Клавиатура";
						this.mas[4].ind = X_SetupList_Find_Keyboard;

						this.mas[5].name = "Начать Поиск";
						this.mas[5].ind = X_SetupList_Find_Start;
						i = 5;

						this.pagecount = i / 5;
						if (i % 5 != 0)
							this.pagecount++;
					}
					break;
				case X_SetupList_Find_Start:
					Find(FindText.Text);
					break;

				case X_SetupList_About:
					{
						this.mas[1].name = "Версия: 2.0";
						this.mas[2].name = "Автор: Sample Author";
						this.mas[3].name = "Сайт: site.example";
						i = 5;
						this.pagecount = i / 5;
						if (i % 5 != 0)
							this.pagecount++;
					}
					break;
			}



		}

		/// <summary>
		/// Marks every record slot empty before another module is chosen, as init does.
		/// </summary>
		private void ClearComponent()
		{
			for (int i = 1; i <= MaxStr - 1; i++)
			{
				Struct[i].Start = -1;
			}
		}

		/// <summary>
		/// Lowercases the query and visits every indexed record of page type. Each segment's t
		/// field is tested with pos, which returns 0 when the query is absent. The first match adds
		/// a row with the page title (header t) and record index, and setting r to Count skips the
		/// rest of that page. pagecount is the ceiling of the match count over 5.
		/// </summary>
		private void Find(string s)
		{
			int z;

			int j = 0;

			MasClear();
			s = s.ToLower();
			for (int i = 1; i <= MaxStr - 1; i++)
			{
				if (Struct[i].Start != -1)
				{
					TStruct E = LoadElement(i);
					if (E.T == this.S_Page)
					{

						for (int r = 0; r < E.Text.Count; r++)
						{
							string e = DataLoad(E.Text[r]).t.ToLower();
							if (e != "")
							{
								z = pos(s, e);
								if (z != 0)
								{
									j++;
									this.mas[j].name = DataLoad(E.Text[0]).t;
									this.mas[j].ind = i;
									this.mas[j].type = E.T;
									r = E.Text.Count; //break
								}
							}
						}
					}
				}
			}
			this.pagecount = j / 5;
			if (j % 5 != 0)
				this.pagecount++;
		}

		/// <summary>
		/// Handles a tap in list modes when no slide is running. Row z = (Y + 48) / 48, so Y 0..47
		/// gives row 1 and Y 100 gives row 3. A pending Find_Start screen is popped so it is not
		/// restored later.
		/// </summary>
		private void Main_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.Scrolling = false;
			if (this.AnimPage.Speed.Y == 0 && this.AnimPage.Speed.X == 0 && this.regime != this.S_Page && this.regime != this.S_Loading)
			{

				int z = (e.Y + 48) / 48;
				int i = z + ((this.page - 1) * 5);


				if (this.SetupDir[this.SetupDir[0]] == X_SetupList_Find_Start)
				{
					this.SetupDir[0]--;
				}

				if (this.mas[i].type == "F")
				{
					this.OpenFloder(this.mas[i].ind, false);
					PaintX(1, ref AnimPage.Next);
					this.AnimPage.Speed.X = 1;
				}
				else if (this.mas[i].type == "M")
				{
					// The loading screen slides in with Loading set. Main_Paint starts
					// LoadComponent once that slide ends.
					CopyB(ref AnimPage.Next, LoadingPage);
					this.AnimPage.Speed.X = 1;
					this.AnimPage.Loading = true;
					this.AnimPage.LoadingName = this.mas[i].name;

				}
				else if (this.mas[i].type == this.S_Page)
				{
					this.regime = this.S_Page;
					PageImgCreate(this.mas[i].ind);
					PaintX(0, ref AnimPage.Next);
					this.AnimPage.Speed.X = 1;
					// Dir depth rises without storing an index. Going up from the page then drops
					// back to the folder that holds it: depth 2 becomes 3, and Up returns to 2 and
					// reopens Dir[2].
					this.Dir[0]++;
				}
				else if (this.mas[i].type == this.S_Setup)
				{
					switch (this.mas[i].ind)
					{
						case X_SetupList_Find: // Поиск
							SetupPage(X_SetupList_Find, false);
							PaintX(1, ref AnimPage.Next);
							this.AnimPage.Speed.X = 1;
							break;
						case X_SetupList_About: // О программе
							SetupPage(X_SetupList_About, false);
							PaintX(1, ref AnimPage.Next);
							this.AnimPage.Speed.X = 1;
							break;
						case X_SetupList_Find_Start:
							SetupPage(X_SetupList_Find_Start, false);
							PaintX(1, ref AnimPage.Next);
							this.AnimPage.Speed.X = 1;
							break;
						case X_SetupList_Exit: // Выход
							Application.Exit();
							break;
						case X_SetupList_Mod: // Модули
							ClearComponent();
							FileList();
							PaintX(1, ref AnimPage.Next);
							this.AnimPage.Speed.X = 1;
							this.regime = this.S_Floder;
							break;
						case X_SetupList_Back:

							// Restores the saved mode and, for folder mode, the saved list, then
							// slides the snapshot down.
							if (this.AnimPage.move == 0 && this.regime == this.S_Setup)
							{
								this.regime = this.Sregime;
								if (this.regime == this.S_Floder)
								{
									for (int j = 0; j <= this.mas.Length - 1; j++)
									{
										this.mas[j] = this.mas2[j];
									}
									this.page = this.page2;
									this.pagecount = this.pagecount2;
									this.PaintX(this.page, ref this.SBit);
								}
								this.CopyB(ref AnimPage.Next, this.SBit);
								this.AnimPage.Speed.Y = -1;
							}
							break;
						case X_SetupList_Find_Keyboard:
							if (inputPanel1.Enabled == true)
							{
								inputPanel1.Enabled = false;
							}
							else
							{
								inputPanel1.Enabled = true;
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Loads the embedded resource "MRB.res.&lt;floder&gt;.&lt;name&gt;" as a new bitmap. The
		/// caller disposes it.
		/// </summary>
		private System.Drawing.Bitmap Res(string floder, string name)
		{
			return new Bitmap(execAssem.GetManifestResourceStream("MRB.res." + floder + "." + name));
		}


		/// <summary>
		/// Does nothing at the root folder (depth 1). Otherwise it pops one level, reopens that
		/// folder without pushing and slides right.
		/// </summary>
		private void UpFloder()
		{
			if (this.Dir[0] > 1)
			{
				this.Dir[0]--;
				this.OpenFloder(this.Dir[this.Dir[0]], true);
				PaintX(1, ref AnimPage.Next);
				this.AnimPage.Speed.X = -1;
			}
		}

		/// <summary>
		/// Same as UpFloder, but for the setup stack.
		/// </summary>
		private void UpSetup()
		{
			if (this.SetupDir[0] > 1)
			{
				this.SetupDir[0]--;
				this.SetupPage(this.SetupDir[this.SetupDir[0]], true);
				PaintX(1, ref AnimPage.Next);
				this.AnimPage.Speed.X = -1;
			}
		}

		/// <summary>
		/// Sets NextDown only when there is a later list page or room to scroll. The old pressed
		/// image is disposed before it is replaced.
		/// </summary>
		private void Next_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (this.regime != this.S_Page && this.page != this.pagecount && this.pagecount != 0)
			{
				this.NextDown = true;
			}

			if (this.regime == this.S_Page && this.PageY < this.PageYMax)
			{
				this.NextDown = true;
			}
		
			Next.Image.Dispose();
			Next.Image = Res("menu", "B4D.PNG");
		}

		private void Next_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.NextDown = false;
			Next.Image.Dispose();
			Next.Image = Res("menu", "B4U.PNG");
		}

		/// <summary>
		/// Sets BackDown only when there is an earlier list page or the page is scrolled down.
		/// </summary>
		private void Back_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (this.regime != this.S_Page && this.page != 1)
			{
				this.BackDown = true;
			}

			if (this.regime == this.S_Page && this.PageY > 0)
			{
				this.BackDown = true;
			}

			Back.Image.Dispose();
			Back.Image = Res("menu", "B1D.PNG");
		}

		private void Back_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.BackDown = false;
			Back.Image.Dispose();
			Back.Image = Res("menu", "B1U.PNG");
		}

		private void Opt_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Opt.Image.Dispose();
			Opt.Image = Res("menu", "B3D.PNG");
		}

		/// <summary>
		/// Toggles setup when no vertical slide is running and nothing is loading. Opening setup
		/// saves the mode, the screen snapshot (page mode) or the list state, then slides up the
		/// screen on top of SetupDir. move starts at X_Speed, so the first tick draws at offset 0.
		/// Closing setup restores the saved state and slides the snapshot down.
		/// </summary>
		private void Opt_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Opt.Image.Dispose();
			Opt.Image = Res("menu", "B3U.PNG");
			if (this.AnimPage.move == 0 && this.AnimPage.Speed.Y == 0 && this.regime != this.S_Loading)
			{
				if (this.regime != this.S_Setup)
				{
					this.Sregime = this.regime;

					if (this.regime == this.S_Page)
					{
						this.CopyB(ref SBit, AnimPage.Last);
					}
					else
					{
						for (int i = 0; i <= this.mas.Length - 1; i++)
						{
							this.mas2[i] = this.mas[i];
						}
						this.page2 = this.page;
						this.pagecount2 = this.pagecount;
					}

					this.regime = this.S_Setup;
					SetupPage(SetupDir[SetupDir[0]], true);
					PaintX(1, ref AnimPage.Next);
					this.AnimPage.move = X_Speed;

					this.AnimPage.Speed.Y = 1;
				}
				else
				{
					if (this.SetupDir[this.SetupDir[0]] == X_SetupList_Find_Start)
					{
						this.SetupDir[0]--;
					}

					this.regime = this.Sregime;
					this.MasClear();
					if (this.regime == this.S_Floder)
					{
						for (int i = 0; i <= this.mas.Length - 1; i++)
						{
							this.mas[i] = this.mas2[i];
						}
						this.page = this.page2;
						this.pagecount = this.pagecount2;
						this.PaintX(this.page, ref this.SBit);
					}
					this.CopyB(ref AnimPage.Next, this.SBit);
					this.AnimPage.Speed.Y = -1;
				}
			}
		}



		private void Up_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Up.Image.Dispose();
			Up.Image = Res("menu", "B2D.PNG");
		}

		private void Up_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Up.Image.Dispose();
			Up.Image = Res("menu", "B2U.PNG");
			this.Button('U');
		}

		/// <summary>
		/// Only 'U' is handled, and only when idle. Page mode switches regime to folder first, so
		/// the next test then runs UpFloder in the same call.
		/// </summary>
		private void Button(char c)
		{

			switch (c)
			{
				case 'U':
					if (this.AnimPage.Speed.X == 0 && this.AnimPage.Speed.Y == 0)
					{
						if (this.regime == this.S_Page)
						{
							this.regime = this.S_Floder;
							this.mas[0].type = "";
						}

						if (this.regime == this.S_Floder)
						{
							this.UpFloder();
						}

						if (this.regime == this.S_Setup)
						{
							this.UpSetup();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Wraps code into 0..255 (-1 becomes 255), then decodes it as ASCII, which turns bytes
		/// above 127 into '?'.
		/// </summary>
		public static char chr(int code)
		{
			code = code % 256;
			if (code < 0)
				code = code + 256;
			byte b1 = Convert.ToByte(code);
			System.Text.Encoding myEnc = System.Text.Encoding.ASCII;
			byte[] b2 = new byte[1];
			b2[0] = b1;
			char[] arr = myEnc.GetChars(b2);
			return arr[0];
		}

		/// <summary>
		/// Encodes c as ASCII and returns its byte; characters outside ASCII give 63 ('?').
		/// </summary>
		public static byte ord(char c)
		{
			System.Text.Encoding myEnc = System.Text.Encoding.ASCII;
			char[] arr = new char[1];
			arr[0] = c;
			byte[] barr = myEnc.GetBytes(arr);
			return barr[0];
		}

		/// <summary>
		/// Substring with the length clamped to the end of s: copy("abc", 1, 10) gives "bc".
		/// </summary>
		public string copy(string s, int i, int Len)
		{
			if ((Len + i > s.Length))
			{
				Len = s.Length - i;
			}
			return s.Substring(i, Len);
		}


		/// <summary>
		/// 1-based index of substr in s, or 0 when absent: pos("]", "ab]") is 3.
		/// </summary>
		public int pos(string substr, string s)
		{
			return s.IndexOf(substr) + 1;
		}


		/// <summary>
		/// Parses a field string such as "X:t[abc]l[5]". A leading "c:" sets typ. Then each key
		/// character, optionally preceded by '.', is followed by '[' and a value ending at ']',
		/// which is removed along with it. Here t = "abc" and l = 5, and unknown keys are skipped.
		/// The default font is DataFont.
		/// </summary>
		private TData DataLoad(string str)
		{
			TData result = new TData();
			result.ind = 0;
			result.t = "";
			result.u = "";
			result.p.x = 0;
			result.p.y = 0;
			result.r.Left = 0;
			result.r.Right = 0;
			result.r.Top = 0;
			result.r.Bottom = 0;
			result.l = 0;
			result.n = 0;
			result.active = false;
			result.typ = "";
			result.f = this.DataFont;
			string S = str;
			while (S != "")
			{
				if (S == "")
				{
					break;
				}
				else
				{
					if (S[1] == this.S_Rzd[0])
					{
						result.typ = S[0].ToString();
						S = copy(S, 2, S.Length);
					}
				}


				if (S == "")
				{
					break;
				}

				string t = S[0].ToString();

				if (t == this.S_Dot)
				{
					t = S[1].ToString();
					S = S.Remove(0, 1);
				}

				S = S.Remove(0, 2);


				if (t == this.S_mLink)
				{
					result.l = System.Convert.ToInt32(this.copy(S, 0, this.pos(this.S_Cl, S) - 1));
				}
				if (t == this.S_Number)
				{
					result.n = System.Convert.ToInt32(this.copy(S, 0, this.pos(this.S_Cl, S) - 1));
				}
				if (t == this.S_mText)
				{
					result.t = this.copy(S, 0, pos(this.S_Cl, S) - 1);
				}
				if (t == this.S_Type)
				{
					result.u = this.copy(S, 0, this.pos(this.S_Cl, S) - 1);
				}
				if (t == this.S_Point)
				{
					string pnt = this.copy(S, 0, this.pos(this.S_Cl, S) - 1);

					// Point values are "x.y": "10.20" gives x 10 and y 20.
					result.p.x = System.Convert.ToInt16(this.copy(pnt, 0, this.pos(this.S_Dot, pnt) - 1));
					result.p.y = System.Convert.ToInt16(this.copy(pnt, this.pos(this.S_Dot, pnt), S.Length));
				}
				if (t == this.S_Rect)
				{
					string pnt = this.copy(S, 0, this.pos(this.S_Cl, S) - 1);

					// Rectangle values are ordered Left.Top.Right.Bottom.
					result.r.Left = System.Convert.ToInt16(this.copy(pnt, 0, this.pos(this.S_Dot, pnt) - 1));
					pnt = this.copy(pnt, this.pos(this.S_Dot, pnt), pnt.Length);
					result.r.Top = System.Convert.ToInt16(this.copy(pnt, 0, this.pos(this.S_Dot, pnt) - 1));
					pnt = this.copy(pnt, this.pos(this.S_Dot, pnt), pnt.Length);
					result.r.Right = System.Convert.ToInt16(this.copy(pnt, 0, this.pos(this.S_Dot, pnt) - 1));
					result.r.Bottom = System.Convert.ToInt16(this.copy(pnt, this.pos(this.S_Dot, pnt), pnt.Length));
				}
				if (t == this.S_Font)
				{
					string pnt = this.copy(S, 0, this.pos(this.S_Cl, S) - 1);
					float ts;
					int fs;
					// The first dot part of a font value is skipped; then come the size and the
					// style. For example "a.12.1" gives 12-point bold Times New Roman.
					pnt = this.copy(pnt, this.pos(this.S_Dot, pnt), pnt.Length);
					ts = System.Convert.ToSingle(this.copy(pnt, 0, this.pos(this.S_Dot, pnt) - 1));
					fs = System.Convert.ToInt16(this.copy(pnt, this.pos(this.S_Dot, pnt), pnt.Length));
					FontStyle fstyle = FontStyle.Regular;

					if (fs == 1)
					{
						fstyle = FontStyle.Bold;
					}

					result.f = new Font("Times New Roman", ts, fstyle);

				}
				S = S.Remove(0, this.pos(this.S_Cl, S));
			}

			return result;
		}

		/// <summary>
		/// Changes each byte in place and returns the same array. For 1-based position c, znak is 2
		/// when c divides by 3, otherwise -1, and 33 when c divides by 666. The byte gains ((c*c +
		/// 1) % 47 * (znak + c) * znak + c) * x, taken mod 256 into 0..255. For c = 1 the factor is
		/// 1, adding x; for c = 3 it is 10 * 5 * 2 + 3 = 103.
		/// </summary>
		private byte[] Zach(byte[] s, int x)
		{
			int c;
			int znak;
			int j;
			for (int i = 0; i <= s.Length - 1; i++)
			{
				c = i + 1;
				if (c % 3 == 0)
				{
					znak = 2;
				}
				else
				{
					znak = -1;
				}

				if (c % 666 == 0)
				{
					znak = 33;
				}

				j = s[i] + (((c * c + 1) % 47 * (znak + c) * znak + c) * x);
				j = j % 256;
				while (j < 0)
				{
					j += 256;
				}
				s[i] = Convert.ToByte(j);
			}
			return s;
		}

		/// <summary>
		/// Reads the whole file into a byte array.
		/// </summary>
		private byte[] GetFile(string FileName)
		{
			FileStream s = new FileStream(FileName, FileMode.Open, FileAccess.Read);
			BinaryReader rfile = new BinaryReader(s);
			byte[] b = rfile.ReadBytes(Convert.ToInt32(s.Length));
			s.Close();
			rfile.Close();
			return b;
		}

		/// <summary>
		/// Runs the file bytes through Zach with x set to minus the byte count, so the result
		/// depends on the file length.
		/// </summary>
		private byte[] DeCompile(string path)
		{
			byte[] B = GetFile(path);
			return Zach(B, -B.Length);
		}


		/// <summary>
		/// Decodes the module, wraps it in '|' and scans it. "H" right after '|' opens a header: at
		/// j = 1 it is the module header, otherwise it starts record D.l. A record ends at '|'
		/// followed by "E", with End just before it. Resource headers advance j by D.n so their
		/// bytes are not scanned for markers. The root folder is opened at the end.
		/// </summary>
		private void LoadComponent(string filename)
		{
			string mrb_file_path;
			int st;
			int j;
			int y;


			mrb_file_path = Path.Combine(mainpath, filename + "." + X_FileType);
			this.Head.FileName = mrb_file_path;

			this.Dir[0] = 0;


			TData D;


			string s;
			this.b = this.DeCompile(mrb_file_path);

			this.text = System.Text.Encoding.GetEncoding(1251).GetString(b, 0, b.Length);

			this.text = this.S_I + this.text + this.S_I;

			st = -1;

			AnimPage.LoadingMax = this.text.Length - 2;

			for (j = 1; j <= this.text.Length - 2; j++)
			{
				// Every time j passes another 1/15 of the text, LoadingValue is updated and
				// DoEvents lets the timer repaint the bar.
				if (j - AnimPage.LoadingValue > ((this.text.Length - 2) / X_Otst))
				{
					AnimPage.LoadingValue = j;
					Application.DoEvents();
				}
				if (this.text[j] == this.S_Head[0] && this.text[j - 1] == this.S_I[0])
				{
					s = this.copy(this.text, j, this.text.Length);
					// pos gives the 1-based place p of the next '|'. copy(s, 2, p - 3) then takes
					// the header fields after "H" and one separator, stopping just before '|'.
					y = this.pos(this.S_I, s) - 3;
					D = DataLoad(this.copy(s, 2, y));
					if (j == 1)
					{
						st = -666;
						this.Head.version = D.n;
						this.Head.Name = D.t;
						this.Head.start = D.l;
						st = -1;
						j += y;
					}
					else
					{
						st = D.l;
						Struct[st].Start = j;
					}
					if (D.u != "")
					{
						if (D.u[0] == this.S_Resurse[0])
						{
							j = j + D.n;
						}
					}
				}
				else
				{
					if (st != -1)
					{
						if (this.text[j] == this.S_I[0])
						{
							if (this.text[j + 1] == this.S_End[0])
							{
								Struct[st].End = j - 1;
								st = -1;
							}
						}
					}
				}
			}

			this.AnimPage.Loading = false;
			this.regime = this.S_Floder;
			this.OpenFloder(this.Head.start, false);


		}


		/// <summary>
		/// Returns a 1x1 blank bitmap for index 0 or for a record that is not a resource. Otherwise
		/// it builds a bitmap from the record's byte stream.
		/// </summary>
		private Bitmap ResurseLoad(int ind)
		{
			Bitmap result = new Bitmap(1,1);
			if (ind == 0)
			{
				return result;
			}
			else
			{
				TStruct T = this.LoadElement(ind);

				if (ind == 0 || T.T[0] != this.S_Resurse[0])
				{
					return result;
				}
				else
				{
					result = new Bitmap(T.Resurs);

					return result;
				}
			}
		}


		/// <summary>
		/// Word-wraps s into rectangle R, drawing it on a temporary bitmap that is then copied onto
		/// res at (Left, Top); an empty or inverted R leaves res unchanged. Tokens are a single
		/// space, a "~c...;" escape, or a run of characters without spaces or '~'. A token wraps to
		/// a new line only if it overflows the width after a space has been seen.
		/// </summary>
		private Bitmap DrawTextX(Bitmap res, string s, TRect R, Font F)
		{
			if (R.Left >= R.Right || R.Top >= R.Bottom)
			{
				return res;
			}
			else
			{
				int j; int width = R.Right - R.Left; int height = R.Bottom - R.Top;

				int x; int y;

				// Create a bitmap and obtain a Graphics object for it
				Bitmap RES = new Bitmap(width, height);
				Graphics GraphicsObj = Graphics.FromImage(RES);
				GraphicsObj.Clear(Color.White);


				Font Fsym = new Font("Symbol", F.Size, F.Style);
				Brush BBrush = new SolidBrush(Color.Black);

				x = 0; y = 0;
				j = 0;
				string S = "";
				bool Probel = false;
				while (j <= s.Length - 1)
				{
					if (s[j] == ' ')
					{
						S = " ";
						j++;
						Probel = true;
					}
					else if (s[j] == '~')
					{
						while (j <= s.Length - 1 && s[j] != ';')
						{
							S += s[j];
							j++;
						}
						S += s[j];
						j++;
					}
					else
					{
						while (j <= s.Length - 1 && (!(s[j] == ' ' || s[j] == '~')))
						{
							S += s[j];
							j++;
						}
					}

					if (S != "")
					{
						if (S[0] != '~')
						{
							if (x + GraphicsObj.MeasureString(S, F).Width <= width || Probel == false)
							{
								GraphicsObj.DrawString(S, F, BBrush, x, y);
								x += (int) GraphicsObj.MeasureString(S, F).Width;
							}
							else
							{
								y += (int) GraphicsObj.MeasureString(S, F).Height;
								x = 0;
								GraphicsObj.DrawString(S, F, BBrush, x, y);
								x += (int) GraphicsObj.MeasureString(S, F).Width;
							}
						}
						else
						{
							// For "~Sab;", s1 is "S" and S becomes "ab". "#" with "13" starts a
							// new line, "S" draws in the Symbol font 2 pixels higher, and "L"
							// draws 3 points smaller, shifted down by half its height.
							string s1 = S[1].ToString();
							S = S.Remove(0, 2);
							S = S.Remove(S.Length - 1, 1);

							switch (s1)
							{
								case "#":
									{
										if (S == "13")
										{
											x = 0;
											y = y + (int) GraphicsObj.MeasureString(S, F).Height;
										}
									}
									break;
								case "S":
									{
										if (x + (int) GraphicsObj.MeasureString(S, Fsym).Width <= width || Probel == false)
										{
											GraphicsObj.DrawString(S, Fsym, BBrush, x, y - 2);
											x += (int) GraphicsObj.MeasureString(S, Fsym).Width;
										}
										else
										{
											y += (int) GraphicsObj.MeasureString(S, Fsym).Height;
											x = 0;
											GraphicsObj.DrawString(S, Fsym, BBrush, x, y - 2);
											x += (int) GraphicsObj.MeasureString(S, Fsym).Width;
										}
									}
									break;
								case "L":
									{
										int FSS = (int) F.Size;
										F = new Font(F.Name, FSS - 3, F.Style);

										if (x + (int) GraphicsObj.MeasureString(S, F).Width > width)
										{
											if (Probel == true)
											{
												y += (int) GraphicsObj.MeasureString(S, F).Height;
											}
										}
										int bufy = y;
										GraphicsObj.DrawString(S, F, BBrush, x, y + ((int) GraphicsObj.MeasureString(S, F).Height) / 2);

										x += (int) GraphicsObj.MeasureString(S, F).Width;
										y = bufy;
										F = new Font(F.Name, FSS, F.Style);
									}
									break;
							} // end switch
							Probel = false;
						}
						S = "";
					}
				}

				Graphics g2 = Graphics.FromImage(res);



				g2.DrawImage(RES, R.Left, R.Top);
				g2.Dispose();
				GraphicsObj.Dispose();
				RES.Dispose();
				Fsym.Dispose();
				BBrush.Dispose();
				return res;
			}
		}


		private void PageImgCreate(int ind)
		{
			this.Element = LoadElement(ind);
			if (ind == -1 || this.Element.T != this.S_Page)
			{
				this.PageImg = new Bitmap(240, 240);
			}


			this.PageY = 0;
			this.PageYMax = DataLoad(this.Element.Text[0]).n;
			this.PageImg.Dispose();
			this.PageImg = new Bitmap(240, 240 + this.PageYMax);

			Graphics g = Graphics.FromImage(this.PageImg);
			g.Clear(System.Drawing.Color.White);

			Bitmap B = new Bitmap(240, 240);


			this.CurrentPage = ind;
			int j;
			for (j = 0; j <= this.Element.Text.Count - 1; j++)
			{
				string s = this.Element.Text[j];
				TData D = DataLoad(this.copy(s, 2, s.Length));
				string t = this.copy(s, 0, 1);
				if (t == this.S_Text)
				{
					string st = D.t;
					DrawTextX(this.PageImg, st, D.r, D.f);
				}
				if (t == this.S_Image)
				{

					B.Dispose();
					B = ResurseLoad(D.l);
					g.DrawImage(B, D.p.x, D.p.y);
				} // if t = S_Image
			} // for
			B.Dispose();
			g.Dispose();
		}


		/// <summary>
		/// Records the drag start: touch Y and PageY at that moment.
		/// </summary>
		private void Main_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (this.regime == this.S_Page)
			{
				this.TouthY = e.Y;
				this.Scrolling = true;
				this.TouthPageY = this.PageY;
			}
		}

		/// <summary>
		/// The new offset is the start offset plus the upward drag, applied only within
		/// 0..PageYMax. Start 100 and drag up 30 gives 130.
		/// </summary>
		private void Main_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (this.regime == this.S_Page && this.Scrolling == true)
			{
				int a = this.TouthPageY + (this.TouthY - e.Y);
				if (a >= 0 && a <= this.PageYMax)
				{
					this.PageY = a;
				}
			}
		}

		/// <summary>
		/// KeyPreview is set, so the form sees keys first; Up arrow acts like the Up button.
		/// </summary>
		private void Main_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Up)
			{
				Button('U');
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// Form is 240x320: the top 240 pixels are the drawn page area and below is an 80-pixel
		/// panel with the Board status strip and 57-pixel Back, Up, Opt and Next buttons. FindText
		/// sits at y 58, inside list row 2 (48..96). The timer ticks every 50 ms.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
			this.mainpanel = new System.Windows.Forms.Panel();
			this.Opt = new System.Windows.Forms.PictureBox();
			this.Next = new System.Windows.Forms.PictureBox();
			this.Up = new System.Windows.Forms.PictureBox();
			this.Back = new System.Windows.Forms.PictureBox();
			this.Board = new System.Windows.Forms.PictureBox();
			this.timer = new System.Windows.Forms.Timer();
			this.FindText = new System.Windows.Forms.TextBox();
			this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel(this.components);
			this.hardwareButton = new Microsoft.WindowsCE.Forms.HardwareButton();
			this.mainpanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainpanel
			// 
			this.mainpanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(100)), ((System.Byte)(149)), ((System.Byte)(237)));
			this.mainpanel.Controls.Add(this.Opt);
			this.mainpanel.Controls.Add(this.Next);
			this.mainpanel.Controls.Add(this.Up);
			this.mainpanel.Controls.Add(this.Back);
			this.mainpanel.Controls.Add(this.Board);
			this.mainpanel.Location = new System.Drawing.Point(0, 240);
			this.mainpanel.Name = "mainpanel";
			this.mainpanel.Size = new System.Drawing.Size(240, 80);
			// 
			// Opt
			// 
			this.Opt.BackColor = System.Drawing.Color.Transparent;
			this.Opt.Location = new System.Drawing.Point(121, 21);
			this.Opt.Name = "Opt";
			this.Opt.Size = new System.Drawing.Size(57, 57);
			this.Opt.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Opt_MouseDown);
			this.Opt.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Opt_MouseUp);
			// 
			// Next
			// 
			this.Next.BackColor = System.Drawing.Color.Transparent;
			this.Next.Location = new System.Drawing.Point(179, 21);
			this.Next.Name = "Next";
			this.Next.Size = new System.Drawing.Size(57, 57);
			this.Next.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Next_MouseDown);
			this.Next.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Next_MouseUp);
			// 
			// Up
			// 
			this.Up.BackColor = System.Drawing.Color.Transparent;
			this.Up.Location = new System.Drawing.Point(63, 21);
			this.Up.Name = "Up";
			this.Up.Size = new System.Drawing.Size(57, 57);
			this.Up.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Up_MouseDown);
			this.Up.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Up_MouseUp);
			// 
			// Back
			// 
			this.Back.BackColor = System.Drawing.Color.Transparent;
			this.Back.Location = new System.Drawing.Point(5, 21);
			this.Back.Name = "Back";
			this.Back.Size = new System.Drawing.Size(57, 57);
			this.Back.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Back_MouseDown);
			this.Back.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Back_MouseUp);
			// 
			// Board
			// 
			this.Board.Image = ((System.Drawing.Image)(resources.GetObject("Board.Image")));
			this.Board.Location = new System.Drawing.Point(0, 0);
			this.Board.Name = "Board";
			this.Board.Size = new System.Drawing.Size(240, 80);
			// 
			// timer
			// 
			this.timer.Enabled = true;
			this.timer.Interval = 50;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// FindText
			// 
			this.FindText.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.FindText.Font = new System.Drawing.Font("Arial", (float) 13, System.Drawing.FontStyle.Bold);
			this.FindText.Location = new System.Drawing.Point(10, 58);
			this.FindText.Name = "FindText";
			this.FindText.Size = new System.Drawing.Size(220, 26);
			this.FindText.TabIndex = 1;
			this.FindText.Text = "Текст";
			this.FindText.Visible = false;
			// 
			// Main
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.ControlBox = false;
			this.Controls.Add(this.FindText);
			this.Controls.Add(this.mainpanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.KeyPreview = true;
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "Main";
			this.Text = "MRB";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Main_MouseUp);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Main_Paint);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Main_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Main_MouseMove);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Main_KeyDown);
			this.mainpanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

	}
}
