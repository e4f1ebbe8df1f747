using System;
using System.Windows.Forms;

namespace testCanApp
{
	static class Program
	{
		/// <summary>
		/// testCanApp.exe CONTROLPORT DATAPORT NAME opens the window of that node.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.Run(new CanNodeForm(int.Parse(args[0]), int.Parse(args[1]), args[2]));
		}
	}
}
