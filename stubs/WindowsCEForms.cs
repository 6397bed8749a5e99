// Stand-in for the handheld's library Microsoft.WindowsCE.Forms, which no registry serves here:
// no soft keyboard and no hardware keys on this machine. Only what src/Main.cs calls.
using System.ComponentModel;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel : Component
	{
		public InputPanel(IContainer container)
		{
			container.Add(this);
		}

		public bool Enabled { get; set; }
	}

	public class HardwareButton : Component
	{
	}
}
