/*
 * Runs the Main form in a message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace Project1
{
	public class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new Main());
		}
	}
}
