using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Project1.Tests
{
	// Raises the form's events through the controls that InitializeComponent wired, and reads its state.
	public static class Drive
	{
		private const BindingFlags All = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

		public static T Get<T>(Main form, string name)
		{
			return (T) typeof(Main).GetField(name, All).GetValue(form);
		}

		public static object Call(Main form, string name, params object[] args)
		{
			return typeof(Main).GetMethod(name, All).Invoke(form, args);
		}

		public static void Raise(Control control, string name, EventArgs e)
		{
			typeof(Control).GetMethod(name, All).Invoke(control, new object[] { e });
		}

		public static void Paint(Main form)
		{
			using (Bitmap screen = new Bitmap(240, 320))
			using (Graphics g = Graphics.FromImage(screen))
			{
				Raise(form, "OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, 240, 320)));
			}
		}

		// Repaints as the timer does until the slide (and a module's loading) has ended.
		public static void Settle(Main form)
		{
			for (int i = 0; i < 200; i++)
			{
				Main.TAnimPage a = Get<Main.TAnimPage>(form, "AnimPage");
				if (a.Speed.X == 0 && a.Speed.Y == 0 && a.move == 0)
				{
					return;
				}
				Paint(form);
			}
			throw new InvalidOperationException("the slide does not end");
		}

		public static MouseEventArgs At(int y)
		{
			return new MouseEventArgs(MouseButtons.Left, 1, 100, y, 0);
		}

		// Taps the screen row that holds y.
		public static void Tap(Main form, int y)
		{
			Raise(form, "OnMouseDown", At(y));
			Raise(form, "OnMouseUp", At(y));
			Settle(form);
		}

		public static void Press(Main form, string button)
		{
			Hold(form, button, 0);
		}

		public static void Hold(Main form, string button, int ticks)
		{
			PictureBox box = Get<PictureBox>(form, button);
			Raise(box, "OnMouseDown", At(20));
			for (int i = 0; i < ticks; i++)
			{
				Paint(form);
			}
			Raise(box, "OnMouseUp", At(20));
			Settle(form);
		}

		public static string Row(Main form, int i)
		{
			return Get<Main.zap[]>(form, "mas")[i].name;
		}

		// The form on the sample module's root folder.
		public static Main Open()
		{
			Main form = new Main();
			Tap(form, 10);
			return form;
		}
	}
}
