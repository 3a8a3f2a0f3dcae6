/*
 * Runs the shot form's message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace ShotOnDesktop
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new DislpayShotForm());
		}
	}
}
